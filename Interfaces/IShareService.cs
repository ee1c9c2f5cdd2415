/*
 * Defines asynchronous sharing of a PDF or image file under a target filename, with an optional
 * source object.
 */
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Interfaces
{
    public interface IShareService
    {
        Task SharePDF(string title, string message, string filePath, string targetFilename, object source = null);
        Task ShareImage(string title, string message, string filePath, string targetFilename, object source = null);
    }
}
