/*
 * Returns the RuntimeTypeHandle of the OpenFileDialog type that the imported namespaces resolve,
 * fixed at compile time by typeof.
 */
using System;
using ActiproSoftware.Windows;
using IxdaRex.WPF;
using Microsoft.Win32;


namespace IxdaRex;


internal sealed class MenuItemStreamSymbolDictionary
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(OpenFileDialog).TypeHandle;
	}
}
