/// <summary>
/// Defines integer sort order increments of one for weapons and two for shields.
/// </summary>
public class SortOrderConstants
{
    public const int WeaponSortOrderIncrement = 1;
    public const int ShieldSortOrderIncrement = 2;
}
