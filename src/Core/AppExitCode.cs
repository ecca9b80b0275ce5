/*
 * Process exit codes, with success as 1 and failure as -1.
 */
namespace Core
{
	public enum AppExitCode
	{
		success = 1,
		failure = -1,
		userCancel = -2,
		none = 0
	}
}
