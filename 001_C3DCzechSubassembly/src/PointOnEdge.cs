/*
 * Holds a vertex index and a parameter as one value.
 */
namespace C3DCzechSubassembly
{
    public struct PointOnEdge
    {
        public int VertexIndex { get; set; }

        public double Parameter { get; set; }

       
    }
}
