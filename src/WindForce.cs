// Strength of the wind that sways plants and moves the clouds; Weak (0) is no wind animation
public enum WindForce
{
    Weak,
    Normal,
    Strong
}
