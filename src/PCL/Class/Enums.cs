/*
 * Error codes in the 61000 range, each paired with a Description text that
 * EnumExtension.ToDescription reads back by reflection.
 */
using System.ComponentModel;

namespace PCL.Class
{
    public class Enums
    {
        public enum ERROR_PCL_UTIL
        {
            [Description("No COM port is associated with companion")]
            NO_COM_PORT = 61000,
            [Description("COM port associated with companion is invalid")]
            INVALID_COM_PORT = 61001,
            [Description("Error during RAS entry creation")]
            NO_RAS_ENTRY = 61002
        }
    }
}
