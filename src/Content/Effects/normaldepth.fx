// Placeholder effect: only the parameters the game sets.
float4x4 WorldViewProj;
float4x4 World;
