/* Stand-in for Plugin.BLE's abstractions (not served here): the characteristic property flags, with
 * the bit values of the Bluetooth GATT characteristic properties. */
using System;

namespace Plugin.BLE.Abstractions
{
    [Flags]
    public enum CharacteristicPropertyType
    {
        Read = 2
    }
}
