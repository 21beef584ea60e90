/*
 * Defines four named validation states with fixed values 0 through 3.
 */
namespace PCInformation
{
    public enum HDDValidationState
    {
        FileExists = 0,
        ReadData = 1,
        IsValid = 2,
        NotValid = 3
    }
}
