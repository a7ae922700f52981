// Placeholder effect: only the parameters the game sets.
float2 ScreenResolution;
