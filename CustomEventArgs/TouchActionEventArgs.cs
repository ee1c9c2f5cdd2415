/*
 * Event data for one touch report: a pointer id, the action type, the position, and whether the
 * pointer is in contact. All four are set once by the constructor, because the setters are
 * private.
 */
using System;
using MitaNex.Mobile.Enums;
using Microsoft.Maui.Graphics;

namespace MitaNex.Mobile.CustomEventArgs
{
	public class TouchActionEventArgs : EventArgs
	{
		public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
		{
			Id = id;
			Type = type;
			Location = location;
			IsInContact = isInContact;
		}

		public long Id { get; private set; }
		public TouchActionType Type { get; private set; }
		public Point Location { get; private set; }
		public bool IsInContact { get; private set; }
	}
}
