// Placeholder effect: only the parameters the game sets.
float2 Position;
float AspectRatio;
float Zoom;
