/*
 * Flag values for the Windows exit call, typed uint; LOGOFF is zero, so OR-ing in FORCE gives 0x4.
 */
namespace SerenityCompanionService.Enum
{
	public enum ExitWindowsFlags : uint
	{
		EWX_LOGOFF = 0x0,
		EWX_FORCE = 0x4,
	}
}
