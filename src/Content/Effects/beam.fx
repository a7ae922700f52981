// Placeholder effect: only the parameters the game sets.
float4x4 worldViewProj;
float aspectRatio;
float3 beamNormalScreen;
float beamWidth;
float4 beamColor;
