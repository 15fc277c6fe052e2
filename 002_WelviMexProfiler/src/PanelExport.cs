/*
 * Previews a sample image and lets the user load it by dialog or drag and drop, print it, export
 * it as TIFF, and export the ICC profile. Image data and settings live in VM. The display choice
 * in rbDisplay decides which VM bitmap UpdateImage puts into pic. UpdateImage runs again after a
 * load, on a display or intent change, each time the panel is shown, and when VM reports a
 * HasICCData change.
 */
using System;
using WelviMex.Basic;
using Eto.Drawing;
using Eto.Forms;
using WelviMex.Common;

namespace WelviMex.Profiler
{
  public class PanelExport : ProfilerPanel
  {
    // Export ICC profile left top
    private Button btnExportIcc = new Button { Text = Resources.Btn_IccExport };

    // Images
    private Button btnLoadImage = new Button { Text = Resources.Btn_ImgLoad };
    private Button btnPrintImage = new Button { Text = Resources.Btn_ImgPrint };
    private Button btnExportImage = new Button { Text = Resources.Btn_ImgExport };
    /// <summary>
    /// Picks which of the three VM bitmaps is shown; InitializeComponent preselects
    /// ePrintWithProfile.
    /// </summary>
    private EnumRadioButtonList<enmDisplay> rbDisplay = new EnumRadioButtonList<enmDisplay>
    {
      Orientation = Orientation.Vertical,
      Spacing = LBEtoCommon.SpacingS,
      Padding = LBEtoCommon.Padding,
    };
    private ImageView pic = new ImageView();
    /// <summary>
    /// Rendering intent choice, bound to VM.RendIntent in the Shown handler.
    /// </summary>
    EnumRadioButtonList<PrintConfig.enmRendIntent> rbRendIntent = new EnumRadioButtonList<PrintConfig.enmRendIntent>()
    {
      Orientation = Orientation.Vertical,
      Spacing = LBEtoCommon.SpacingS,
      Padding = LBEtoCommon.Padding,
    };
    public PanelExport(FormEtoProfiler parent) : base(parent)
    {
      InitializeComponent();

      // Export ICC Profile
      btnExportIcc.Click += (sender, e) => FormProfiler.ExportIccProfile();

      // Bindings and the view-model subscription are set up here rather than in the constructor;
      // the bindings and VM_PropertyChanged are removed before they are added, so each further
      // Shown event leaves one of each.
      Shown += (sender, e) =>
      {
        btnExportIcc.Unbind();
        rbDisplay.Unbind();
        rbRendIntent.Unbind();
        btnExportIcc.Bind(c => c.Enabled, VM, m => m.HasICCData);
        rbDisplay.Bind(c => c.Enabled, VM, m => m.HasICCData);
        rbRendIntent.Bind(c => c.SelectedValue, VM, m => m.RendIntent);

        // Bind events
        VM.PropertyChanged -= VM_PropertyChanged;
        VM.PropertyChanged += VM_PropertyChanged;

        // Set size of image display
        pic.Height = 300;
        pic.Width = 400;

        UpdateImage();
      };

      rbDisplay.SelectedValueChanged += (sender, e) =>
      {
        // Enable state is refreshed before the redraw, so print, export and intent controls follow
        // the newly chosen display mode.
        UpdateEnableDisable();
        UpdateImage();
      };
      rbRendIntent.SelectedValueChanged += (sender, e) =>
      {
        // Pushes the new selection into VM.RendIntent before UpdateImage runs, so VM already holds
        // the chosen intent when the image is redrawn.
        rbRendIntent.UpdateBindings();
        UpdateImage();
      };

      btnLoadImage.Click += BtnLoadImage_Click;
      btnPrintImage.Click += BtnPrintImage_Click;
      btnExportImage.Click += BtnExportImage_Click;
      pic.DragEnter += Pic_DragEnter;
      pic.DragDrop += Pic_DragDrop;
      pic.AllowDrop = false;
    }

    private void Pic_DragEnter(object sender, DragEventArgs e)
    {
      // Only image files, raw formats included, get a drop effect; for any other file Effects is
      // left unchanged.
      if (CommonMethods.IsImageFile(FormEtoProfiler.FileNameOfDragEvent(e), CommonMethods.ImageFileType.ImageInclRaw))
        e.Effects = DragEffects.Link | DragEffects.Copy | DragEffects.Move;
    }
    private void Pic_DragDrop(object sender, DragEventArgs e)
    {
      var fileName = FormEtoProfiler.FileNameOfDragEvent(e);
      if (CommonMethods.IsImageFile(fileName, CommonMethods.ImageFileType.ImageInclRaw))
      {
        LoadImgSample(fileName);
        e.Effects= DragEffects.None;  // Prevent Etos from loading the image
      }
    }

    #region Event handler
    private void BtnLoadImage_Click(object sender, EventArgs e)
    {
      try
      {
        using (FileDialog fileDialog = new OpenFileDialog())
        {
          fileDialog.Filters.Add(GlobalCnsts.FilterAllImgIncRaw);
          // Loads only when the dialog returns OK with a non-empty file name; exceptions from the
          // dialog or the load are shown in a message box and not rethrown.
          if (fileDialog.ShowDialog(Parent) == DialogResult.Ok && fileDialog.FileName.Length > 0)
          {
            LoadImgSample(fileDialog.FileName);
          }
        }
      }
      catch (Exception ex)
      {
        ex.ExceptionMessageBox();
      }
    }

    /// <summary>
    /// Load sample file.
    /// </summary>
    /// <param name="fileName">Name.</param>
    public void LoadImgSample(string fileName)
    {
      // VM reads the file first, then pic is refreshed for whichever display mode is selected.
      VM.LoadImgSample(fileName);
      UpdateImage();
    }

    private void BtnPrintImage_Click(object sender, EventArgs e)
    {
      using var dlg = new PrintDialog
      {
        PrintSettings = VM.PrintSettings  // At least on Mac, it is necessary to set the values remembered from last time.
      };
      var control = dlg.ControlObject;
      if (dlg.ShowDialog(Parent) == DialogResult.Ok)
      {
        using PrintDocument printDocument = new PrintDocument
        {
          PrintSettings = dlg.PrintSettings  // It is very unhandy that the printer setting is only available after a print dialog is ok - on MacOS, it may be available before but in GTK it is definitely not available before the dialog has shown!
        };
        printDocument.PrintPage += Document_PrintPage;
        printDocument.Name = VM.FileName;
        printDocument.PageCount = 1; // On GTK, the `EndPage` event will not be called when 1st page is printed. So set `PageCount` = 1.
        printDocument.Print();
      }
    }
    private void Document_PrintPage(object sender, PrintPageEventArgs e)
    {
      // Prints VM.ImgSamplePrint, which can differ from the bitmap currently shown in pic.
      PanelPrint.PrintPageBitmap(e, VM.ImgSamplePrint.NativeBitmap);
    }

    private void BtnExportImage_Click(object sender, EventArgs e)
    {
      using FileDialog fileDialog = new SaveFileDialog();
      fileDialog.Filters.Add(GlobalCnsts.FilterTiff);
      // Prefills the dialog with the sample's file name and folder when one is known, otherwise
      // with the demo image name.
      if (!string.IsNullOrEmpty(VM.NameImgSample))
        FormEtoProfiler.SetFileNameAndDirInFileDialog(fileDialog, VM.NameImgSample);
      else
        fileDialog.FileName = Resources.DemoImage;
      if (fileDialog.ShowDialog(Parent) == DialogResult.Ok && fileDialog.FileName.Length > 0)
      {
        // Writes the same bitmap that printing uses, not necessarily the one on screen.
        VM.ImgSamplePrint.SaveAsTiff(fileDialog.FileName);
      }
    }
    private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only HasICCData triggers a redraw; all other property names are ignored.
      switch (e.PropertyName)
      {
        case "HasICCData":
          UpdateImage();
          break;
      }
    }
    private void UpdateEnableDisable()
    {
      // All three controls share one condition, e.g. choosing eOriginal or ePrintNoProfile
      // disables export, print and the intent choice together.
      btnExportImage.Enabled = rbDisplay.SelectedValue == enmDisplay.ePrintWithProfile;
      btnPrintImage.Enabled = rbDisplay.SelectedValue == enmDisplay.ePrintWithProfile;
      rbRendIntent.Enabled = rbDisplay.SelectedValue == enmDisplay.ePrintWithProfile;
    }

    private void UpdateImage()
    {
      // There is no default branch, so an unmatched value leaves the previous image in pic.
      switch (rbDisplay.SelectedValue)
      {
        case enmDisplay.eOriginal:
          pic.Image = VM.ImgSample.NativeBitmap;
          break;
        case enmDisplay.ePrintWithProfile:
          pic.Image = VM.ImgSampleCC.NativeBitmap;
          break;
        case enmDisplay.ePrintNoProfile:
          pic.Image = VM.ImgSampleNoCC.NativeBitmap;
          break;
      }
    }
    #endregion
    /// <summary>
    /// Sets the resource texts for both radio lists and builds the layout: headline, the stretching
    /// image view, a display group holding the mode list, the image buttons and the intent list,
    /// then the ICC export row. The preselection made here happens before the constructor attaches
    /// SelectedValueChanged, so it triggers no handler.
    /// </summary>
    private void InitializeComponent()
    {
      // Radio buttons
      rbDisplay.GetText = arg =>
      {
        switch (arg)
        {
          case enmDisplay.eOriginal: return Resources.Rbtn_ShowOriginal;
          case enmDisplay.ePrintNoProfile: return Resources.Rbtn_PrintWithoutProfile;
          case enmDisplay.ePrintWithProfile: return Resources.Rbtn_PrintWithProfile;
          default: return arg.ToString();
        }
      };
      rbRendIntent.GetText = arg =>
      {
        switch (arg)
        {
          case PrintConfig.enmRendIntent.eINTENT_PERCEPTUAL: return Resources.Rbtn_percept;
          case PrintConfig.enmRendIntent.eINTENT_RELATIVE_COLORIMETRIC: return Resources.Rbtn_relcol;
          case PrintConfig.enmRendIntent.eINTENT_SATURATION: return Resources.Rbtn_saturat;
          case PrintConfig.enmRendIntent.eINTENT_ABSOLUTE_COLORIMETRIC: return Resources.Rbtn_abscol;
          default: return arg.ToString();
        }
      };

      // Panel content
      rbDisplay.SelectedValue = enmDisplay.ePrintWithProfile;
      var content = new StackLayout
      {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Spacing = LBEtoCommon.Spacing.Height,
        Items =
        {
          Resources.Lab_PanExport1,
          new StackLayoutItem(pic, true),
          new GroupBox
          {
            Text=Resources.Lab_Display,
            Content=new StackLayout
            {
              Orientation=Orientation.Horizontal,
              Spacing = LBEtoCommon.Spacing.Width,
              Items=
              {
                rbDisplay,
                new GroupBox
                {
                  Text=Resources.Lab_Image,
                  Content=new StackLayout
                  {
                    Orientation=Orientation.Horizontal,
                    Spacing = LBEtoCommon.Spacing.Width,
                    Padding=LBEtoCommon.Padding,
                    VerticalContentAlignment=VerticalAlignment.Center,
                    Items=
                    {
                      btnLoadImage,
                      btnExportImage,
                      btnPrintImage
                    }
                  }
                },
                rbRendIntent,
              }
            }
          },
          new StackLayout
          {
            Orientation = Orientation.Horizontal,
            VerticalContentAlignment = VerticalAlignment.Center,
            Items =
            {
              Resources.Lab_IccProfile,
              btnExportIcc,
            }
          },
        }
      };
      Content = content;
    }
    /// <summary>
    /// Display modes offered by rbDisplay; their captions come from InitializeComponent.
    /// </summary>
    public enum enmDisplay
    {
      ePrintWithProfile,
      ePrintNoProfile,
      eOriginal,
    }
  }

}
