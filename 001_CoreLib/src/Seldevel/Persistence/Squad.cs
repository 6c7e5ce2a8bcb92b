/*
 * A squad record with settable properties and three derived flags. Deletable mirrors
 * IsCurrentlyRunning, HasDefaultDescription tests Description against a shared regex and a prefix,
 * and IsSentinelSquad passes Description to another check.
 */
using System;
using System.Text.RegularExpressions;
using CoreLib;

namespace Seldevel.Persistence
{
	[Remoting.ConstructClass(Remoting.ConstructType.All)]
	public class Squad : ISquad
	{
		public Squad()
		{
		}

		/// <summary>
		/// Built once for the type and shared by every instance.
		/// </summary>
		private static readonly Regex _defaultDescriptionRegex = new Regex(ViewTree.PublishGroup(12143));

		// implementation of ISquad
		public int DbID
		{
			get;
			set;
		}

		public Guid Guid
		{
			get;
			set;
		}

		public DateTime CreatedTimestamp
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		public bool IsCurrentlyRunning
		{
			get;
			set;
		}

		public bool Deletable
		{
			get
			{
				// A running squad is never deletable.
				return !IsCurrentlyRunning;
			}
		}

		public bool IsNewlyCreated
		{
			get;
			set;
		}

		public bool HasDefaultDescription
		{
			get
			{
				// A null Description never counts as the default description, so this
				// returns false.
				return Description != null && (_defaultDescriptionRegex.IsMatch(Description) || 
					Description.StartsWith(ViewTree.PublishGroup(12093)));
			}
		}

		public bool IsSentinelSquad
		{
			get
			{
				return PathCollection.PublishGroup(Description, ViewTree.PublishGroup(12114));
			}
		}
	}
}
