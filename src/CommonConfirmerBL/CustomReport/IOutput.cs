/*
 * Gives callers one OutputReport call for running any report output.
 */
namespace CommonConfirmerBL.CustomReport
{
    public interface IOutput
    {
        void OutputReport();
    }
}
