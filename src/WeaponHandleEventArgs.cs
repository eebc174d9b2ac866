/*
 * Event data carrying a WeaponHandle; UpdateArgs replaces it so the same instance can be raised
 * again.
 */
using System;

public class WeaponHandleEventArgs : EventArgs
{
    public WeaponHandleEventArgs(WeaponHandle weaponHandle)
    {
        this.WeaponHandle = weaponHandle;
    }

    public WeaponHandle WeaponHandle { get; private set; }

    public void UpdateArgs(WeaponHandle weaponHandle)
    {
        this.WeaponHandle = weaponHandle;
    }
}
