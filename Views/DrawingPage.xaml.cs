/*
 * Lets the user view, delete or draw a sketch for a form field, and hands the result back to a
 * caller through an awaitable task. A caller gets the task from GetFieldValue. The task completes
 * with the field's current media when the user backs out, or with a newly saved media record once
 * a drawing is stored. The constructor picks the mode: an existing value is loaded from storage in
 * view mode, and otherwise a blank template is loaded in create mode. In create mode the
 * Syncfusion editor's pen is armed again each time an image loads or the editor resets.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DrawingPage : ContentPage
{
    /// <summary>
    /// Set by GetFieldValue and cleared right after its SetResult, so each task is completed at
    /// most once; with no pending task, saving still updates the field value.
    /// </summary>
    private TaskCompletionSource<DataCollectorMedia> _taskCompletionSource;
    /// <summary>
    /// View while an existing sketch is shown, Create after InitNewDrawing; it decides whether the
    /// pen is added and whether hardware back asks to save.
    /// </summary>
    EditMode EditMode;
    /// <summary>
    /// Blocks a second DoneClicked from running while one is in progress.
    /// </summary>
    private bool IsCompleting;
    private DrawingViewModel ViewModel => BindingContext as DrawingViewModel;

    public DrawingPage(DrawingViewModel binding, bool readOnly)
    {
        InitializeComponent();

        BindingContext = binding;

        imageEditor.AllowZoom = true;
        TitleLabel.Text = ViewModel.sketchField.Title;

        // An existing sketch is shown without the editing toolbar, and the Done button is
        // relabelled Delete, so one tap clears the value.
        if (ViewModel.sketchField.HasValue)
        {
            imageEditor.ShowToolbar = false;
            // The bytes are read once; the stream factory wraps the same array each time the image
            // source asks for a stream.
            var MediaArray = DependencyService.Get<IStorageService>().GetMedia(ApplicationVariable.CurrentUserName, ViewModel.sketchField.SubmissionReferenceId, ViewModel.sketchField.Value.Filename);
            imageEditor.Source = Microsoft.Maui.Controls.ImageSource.FromStream(() => new MemoryStream(MediaArray));

            EditMode = EditMode.View;
            ToolbarDoneButton.Text = AppResources.Delete;
            ToolbarEditButton.Text = AppResources.Edit;
        }
        else
        {
            InitNewDrawing();
        }
        
        // Only the Done/Delete button is hidden; Back and Edit stay available.
        if(readOnly)
        {
            ToolbarDoneButton.IsVisible = false;
        }
    }

    private void ToolbarItem_EditClicked(object sender, EventArgs e)
    {
        try
        {
            // Relabelling Delete as Done makes the next tap save the edited image instead of
            // deleting it; EditMode stays View.
            ToolbarEditButton.Text = "";
            ToolbarDoneButton.Text = AppResources.Done;
            imageEditor.ShowToolbar = true;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        LocalDiagnostics.LogEvent($"DrawingPage OnAppearing - SubmissionReferenceId: {ViewModel?.sketchField?.SubmissionReferenceId}");
        // Attached on appearing and detached on disappearing, so handlers are not added twice when
        // the page reappears.
        imageEditor.ImageLoaded += ImageCanvas_ImageLoaded;
        imageEditor.BeginReset += ImageCanvas_BeginReset;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        LocalDiagnostics.LogEvent($"DrawingPage OnDisappearing - SubmissionReferenceId: {ViewModel?.sketchField?.SubmissionReferenceId}");
        imageEditor.ImageLoaded -= ImageCanvas_ImageLoaded;
        imageEditor.BeginReset -= ImageCanvas_BeginReset;
    }

    private void ImageCanvas_ImageLoaded(object sender, EventArgs args)
    {
        try
        {
            LocalDiagnostics.LogEvent("DrawingPage ImageCanvas_ImageLoaded");
            // Preselects the pen so the user can draw at once; the stroke is 6 on phones and 7 on
            // other idioms.
            if (EditMode == EditMode.Create)
            {
                var shapeSettings = new Syncfusion.Maui.ImageEditor.ImageEditorShapeSettings()
                {
                    Color = Colors.Black,
                    StrokeThickness = (DeviceInfo.Idiom == DeviceIdiom.Phone) ? 6 : 7,
                };
                imageEditor.AddShape(Syncfusion.Maui.ImageEditor.AnnotationShape.Pen, shapeSettings);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    private void ImageCanvas_BeginReset(object sender, EventArgs args)
    {
        try
        {
            LocalDiagnostics.LogEvent("DrawingPage ImageCanvas_BeginReset");

            // A reset clears the annotation tool, so the pen is added again to keep drawing
            // possible.
            if (EditMode == EditMode.Create)
            {
                var shapeSettings = new Syncfusion.Maui.ImageEditor.ImageEditorShapeSettings()
                {
                    Color = Colors.Black,
                    StrokeThickness = (DeviceInfo.Idiom == DeviceIdiom.Phone) ? 6 : 7,
                };
                imageEditor.AddShape(Syncfusion.Maui.ImageEditor.AnnotationShape.Pen, shapeSettings);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    public Task<DataCollectorMedia> GetFieldValue()
    {
        // Each call replaces the source, so a task returned by an earlier call is no longer
        // completed by this page.
        _taskCompletionSource = new TaskCompletionSource<DataCollectorMedia>();
        return _taskCompletionSource.Task;
    }

    private void ToolbarItem_BackClicked(object sender, EventArgs e)
    {
        BackClicked();
    }

    private void BackClicked()
    {
        try
        {
            LocalDiagnostics.LogEvent("DrawingPage BackClicked");
            // Completes with the value as it stands, which is null if nothing was saved or Delete
            // cleared it.
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(ViewModel.sketchField.Value);
                _taskCompletionSource = null;
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    private void ToolbarItem_DoneClicked(object sender, EventArgs e)
    {
        DoneClicked();
    }

    private void DoneClicked()
    {
        try
        {
            LocalDiagnostics.LogEvent("DrawingPage DoneClicked");
            if (IsCompleting)
                return;
            IsCompleting = true;

            // The button label chooses the action: Delete clears the value and starts a blank
            // drawing in create mode, and any other label saves.
            if (ToolbarDoneButton.Text == AppResources.Delete)
            {
                ViewModel.sketchField.Value = null;
                imageEditor.ShowToolbar = true;
                InitNewDrawing();
            }
            else
            {
                // Queued on the main thread because the image stream is awaited; this lambda runs
                // after DoneClicked has returned.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    string mediaRefID = Guid.NewGuid().ToString();
                    string filename;
                    using (var ms = new MemoryStream())
                    {
                        var imageStream = await imageEditor.GetImageStream();
                        imageStream.CopyTo(ms);
                        var jpgbyteArray = ms.ToArray();
                        var storageService = DependencyService.Get<IStorageService>();
                        // The editor's image is converted by the storage service and stored under
                        // a new GUID for this user and submission, and the returned filename is
                        // recorded.
                        var byteArray = storageService.ConvertMediaToJPG(jpgbyteArray);
                        filename = storageService.SaveMedia(ApplicationVariable.CurrentUserName, ViewModel.sketchField.SubmissionReferenceId, mediaRefID, "png", byteArray);
                    }
                    // Joins the submission's local reference ID and the media GUID with an
                    // underscore, for example 42 and a GUID give "42_" followed by that GUID.
                    string uk = $"{ViewModel.sketchField.DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID}_{mediaRefID}";

                    ViewModel.sketchField.Value = new DataCollectorMedia()
                    {
                        Filename = filename,
                        CreatedTimeStamp = DateTimeHelper.NowCorrected(),
                        UniqueKey = uk
                    };

                    // The caller's task completes only after the image has been stored and the
                    // field value set.
                    if (_taskCompletionSource != null)
                    {
                        _taskCompletionSource.SetResult(ViewModel.sketchField.Value);
                        _taskCompletionSource = null;
                    }
                });
            }
            IsCompleting = false;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }


    private void InitNewDrawing()
    {
        try
        {
            LocalDiagnostics.LogEvent("DrawingPage InitNewDrawing");

            // Loads a packaged blank template as the drawing background.
            imageEditor.Source = Microsoft.Maui.Controls.ImageSource.FromFile("signature_template.png");
            EditMode = EditMode.Create;
            ToolbarDoneButton.Text = AppResources.Done;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    protected override bool OnBackButtonPressed()
    {
        try
        {
            LocalDiagnostics.LogEvent("DrawingPage OnBackButtonPressed");
            // In create mode the user is asked first: Save and Exit runs DoneClicked, Delete and
            // Exit returns the unchanged value, and Cancel does nothing.
            if (EditMode == EditMode.Create)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var action = await DisplayActionSheet(AppResources.WhatDoYouWantToDo, AppResources.Cancel, null,AppResources.SaveAndExit,AppResources.DeleteAndExit);
                    if (action == AppResources.SaveAndExit)
                    {
                        DoneClicked();
                    }
                    else if (action == AppResources.DeleteAndExit)
                    {
                        BackClicked();
                    }
                });
            }
            else
            {
                BackClicked();
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        // Returning true consumes the system back press, so this method never lets the platform
        // pop the page.
        return true;
    }
}
