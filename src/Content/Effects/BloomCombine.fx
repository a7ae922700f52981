// Placeholder effect: only the parameters the game sets.
float BloomIntensity;
float BaseIntensity;
float BloomSaturation;
float BaseSaturation;
