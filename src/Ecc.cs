/*
 * Holds an empty class with only a parameterless constructor.
 */
namespace GardeLio
{
    class Ecc
    {
        public Ecc()
        {
        }
    }
}
