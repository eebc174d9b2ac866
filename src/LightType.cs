/// <summary>
/// Kind of an IndependentLight, either Radial or Flicker; Radial is the default.
/// </summary>
public enum LightType
{
    Radial,
    Flicker
}
