/*
 * Lists value kinds from None as 0 up to List as 14, and declares a callback that takes a
 * MetaSetting.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MetaUI;

public enum MetaSettingType {
	None,
	String,
	Bool,
	Int16,
	Int32,
	Int64,
	UInt16,
	UInt32,
	UInt64,
	Float,
	Double,
	Decimal,
	DateTime,
	Timespan,
	List
}

public delegate void SettingChangedHandler(MetaSetting setting);
