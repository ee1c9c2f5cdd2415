/*
 * Defines PDF launching by file name with an optional close callback.
 */
using System;
namespace MitaNex.Mobile.Interfaces
{
    public interface IPDFViewService
    {
        void LaunchPDF(string filename, Action docClosed = null);
    }
}
