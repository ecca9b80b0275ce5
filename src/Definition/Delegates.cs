/*
 * Declares a callback signature that takes a success count and an error count.
 */
namespace Definition
{
    public class Delegates
    {
        public delegate void CountUp(int successCount, int errorCount);
    }
}
