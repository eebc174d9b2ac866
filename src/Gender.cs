/// <summary>
/// Two values; facial hair is saved and loaded only for Male.
/// </summary>
public enum Gender
{
    Male,
    Female
}
