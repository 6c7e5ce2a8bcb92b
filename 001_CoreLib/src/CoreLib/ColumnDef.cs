/*
 * Base for a list-view column: holds names, captions, alignment, visibility, width and the stat
 * names a column reads, and serves as the row comparer for sorting. Only Name, Visible and the
 * width property are serialized to JSON, because the class opts in member by member. Subclasses
 * supply Compare and may override DisplayText and SetWidth.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace CoreLib
{
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class ColumnDef : IComparer<DirectoryStack>
	{
		private string _name;
		private string _type;
		private string _hint;
		private string _caption;
		private string _menuCaption;
		private WindowProvider _textMeasurer;
		/// <summary>
		/// A new column starts with both flags combined unless GridType is changed.
		/// </summary>
		private AspectToken _gridType = AspectToken.nextAddress | AspectToken.rootNode;
		private DiskDictionary _align;
		private bool _canChangeVisible;
		private float _sizeAbility;
		private bool _visible;
		/// <summary>
		/// Protected so that subclasses overriding SetWidth can store the width themselves.
		/// </summary>
		protected float _width;
		private string[] _statsNeeded;

		public abstract int Compare(DirectoryStack x, DirectoryStack y);

		protected ColumnDef()
		{
		}

		[JsonProperty]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public string Hint
		{
			get { return _hint; }
			set { _hint = value; }
		}

		public string Caption
		{
			get { return _caption; }
			set { _caption = value; }
		}

		public string MenuCaption
		{
			get { return _menuCaption; }
			set { _menuCaption = value; }
		}

		public WindowProvider TextMeasurer
		{
			get { return _textMeasurer; }
			set { _textMeasurer = value; }
		}

		public AspectToken GridType
		{
			get { return _gridType; }
			set { _gridType = value; }
		}

		public DiskDictionary Align
		{
			get { return _align; }
			set { _align = value; }
		}

		public bool CanChangeVisible
		{
			get { return _canChangeVisible; }
			set { _canChangeVisible = value; }
		}

		public float SizeAbility
		{
			get { return _sizeAbility; }
			set { _sizeAbility = value; }
		}

		[JsonProperty]
		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; }
		}

		/// <summary>
		/// This is the serialized width. Writes go through SetWidth, so a subclass override also
		/// runs when JSON sets this property.
		/// </summary>
		[JsonProperty]
		public float NavigateControl
		{
			get { return _width; }
			set { SetWidth(value); }
		}

		protected virtual void SetWidth(float value)
		{
			_width = value;
		}

		public string[] StatsNeeded
		{
			get { return _statsNeeded; }
			set { _statsNeeded = value; }
		}

		public virtual string DisplayText(DirectoryStack listViewItem)
		{
			return "";
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares the StatsNeeded array and the
		/// TextMeasurer with this column.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
