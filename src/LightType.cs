// How a light's reach behaves: Radial keeps MaxDistance, Flicker re-rolls it between MinFlicker and MaxDistance every lighting pass
public enum LightType
{
    Radial,
    Flicker
}
