/*
 * Unknown is the first member, so a default TimeZoneState is Unknown.
 */
namespace ZenlaVo.Win32
{
	public enum TimeZoneState { Unknown, Standard, Daylight }
}
