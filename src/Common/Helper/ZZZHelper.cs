namespace Common.Helper
{
    public static class ZZZHelper
    {
        // Registers the licence of a ZZZ library of the wider product; this program uses none, so there is nothing to register.
        public static void InitZZZ()
        {
        }
    }
}
