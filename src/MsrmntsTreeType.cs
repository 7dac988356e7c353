/*
 * Enumerates the kinds of measurement tree, numbered from one.
 */
using HostServices;

namespace cyreLor
{
	public enum MsrmntsTreeType
    {
		mttMsrmnts2d = 1,
		mttRebars = 2
	}
}
