using System;

namespace AlnoRa.Patches.Filtering;

/// <summary>
/// One bit per quick-filter tab. Undefined marks recipes no tab covers; All is every bit.
/// </summary>
[Flags]
public enum ItemTypeMask
{
    Undefined = 1 << 0,
    Weapon = 1 << 1,
    Bow = 1 << 2,
    Ammo = 1 << 3,
    Shield = 1 << 4,
    Armor = 1 << 5,
    Tools = 1 << 6,
    Food = 1 << 7,
    Material = 1 << 8,
    All = Undefined | Weapon | Bow | Ammo | Shield | Armor | Tools | Food | Material
}
