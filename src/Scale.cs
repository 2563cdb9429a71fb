/*
 * Mutable value type holding two public decimal fields, both zero by default.
 */
namespace IxviLin
{
    public struct Scale
    {
        public decimal scale;
        public decimal value;
    }
}
