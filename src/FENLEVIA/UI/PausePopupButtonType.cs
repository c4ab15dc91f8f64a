/*
 * Enumerates the four actions a pause popup button can trigger; marked serializable.
 */
using System;

namespace FENLEVIA.UI
{
	[Serializable]
	public enum PausePopupButtonType
	{
		GoHome,
		Reset,
		Shop,
		Resume
	}
}
