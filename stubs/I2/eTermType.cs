// Stand-in for I2 Localization's eTermType: what a term's translation holds.
namespace I2.Loc
{
    public enum eTermType { Text, Font }
}
