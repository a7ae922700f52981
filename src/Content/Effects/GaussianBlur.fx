// Placeholder effect: only the parameters the game sets.
float SampleWeights[15];
float2 SampleOffsets[15];
