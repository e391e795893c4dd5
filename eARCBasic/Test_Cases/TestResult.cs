/*
 * Lists the outcomes a test case can report.
 */
namespace eARCBasic.Test_Cases
{
    public enum TestResult
    {
        /// <summary>
        /// Values count up from zero: PASSED is 0.
        /// </summary>
        PASSED,
        WARNING,
        FAILED,
        SKIPPED,
        INCONCLUSIVE,
        NULL
    }
}
