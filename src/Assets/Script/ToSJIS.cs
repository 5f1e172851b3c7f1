/*
 * Declares one part of a partial class holding a static ushort array.
 */
namespace USEncoder
{
    public partial class ToSJIS
    {
        public ToSJIS()
        {
        }
        /// <summary>
        /// Static, so every instance shares this one array.
        /// </summary>
        private static ushort[] table;

    }
}
