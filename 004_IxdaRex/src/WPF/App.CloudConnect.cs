/*
 * Four empty subclasses that place Seldevel view-model detail types in IxdaRex.WPF, each
 * constructor calling only the base constructor.
 */
using System;
using GalaSoft.MvvmLight.CommandWpf;
using LiteHtmlSharp;
using Seldevel;
using System.Windows;
using CoreLib;
using Utils;

namespace IxdaRex.WPF
{
    /// <summary>
    /// SerializableAttribute is not inherited, so each subclass needs its own marking to be
    /// serializable.
    /// </summary>
    [Serializable]
    public class TraceWindowDetails : Seldevel.ViewModel.TraceWindowDetails
    {
        public TraceWindowDetails () : base()
        {
        }
    }

    [Serializable]
    public class SummaryWindowDetails : Seldevel.ViewModel.SummaryWindowDetails
    {
        public SummaryWindowDetails () : base()
        {
        }
    }

    [Serializable]
    public class SummaryHostDetails : Seldevel.ViewModel.SummaryHostDetails
    {
        public SummaryHostDetails () : base()
        {
        }
    }

    [Serializable]
    public class WindowDetails : Seldevel.ViewModel.WindowDetails
    {
        public WindowDetails () : base()
        {
        }
    }
}
