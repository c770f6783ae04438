// Stand-in for the licence check that Image2Pdf asks before unlocking the PDF library.
// It always refuses: V() never answers a value that unlocks, whatever it is given.
namespace m1
{
    public class M1
    {
        public M1(string product, int pdfA, int level)
        {
        }

        public object V()
        {
            return 0;
        }
    }
}
