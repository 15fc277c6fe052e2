using System.Collections.Generic;
using System.ComponentModel;
using WelviMex.Basic;
using WelviMex.Common;
using Eto.Forms;

namespace WelviMex.Profiler
{
  /// <summary>Display long lasting work progress.</summary>
  public class FormEtoProgress : Form
  {
    /// <summary>
    /// List of single processes, only used to manage items.
    /// </summary>
    private List<ProgressItem> progressItems = new List<ProgressItem>();

    /// <summary>
    /// Flag that is set when the form has been closed or closing button has been pressed.
    /// </summary>
    private bool isClosedOrCanceled = false;

    #region Controls
    private ProgressBar progressBar = new ProgressBar();
    #endregion

    public FormEtoProgress(string msg, string title = "colymp")
    {
      Title = title;

      // Progress Bar: Total
      // Cancel Button
      var buttonCancel = new Button { Text = Resources.Btn_ProgressCancel };
      // Cancelling closes the form, so the Closing handler marks every item as canceled.
      buttonCancel.Click += (sender, e) => Close();

      // Content
      var layout = new StackLayout { HorizontalContentAlignment = HorizontalAlignment.Center };
      layout.Items.Add(msg);  // Headline
      layout.Items.Add(progressBar);  // Progress bar for determinative tasks
      layout.Items.Add(buttonCancel);  // Cancel the task ongoing
      Content = layout;

      // Closing, by button or window, is the single place where cancellation is propagated to the
      // items.
      Closing += FormEtoProgress_Closing;
    }

    /// <summary>Update parent progress bar.</summary>
    public void UpdateProgress()
    {
      // The bar shows the sum of all item values against a maximum that AddProgressItem keeps at
      // least as large as the sum of item maxima.
      var val = 0;
      foreach (var item in progressItems)
      {
        val += item.ParentValue;
      }
      progressBar.Value = val;
    }

    /// <summary>
    /// Add one progress item to this prgres item taking care of the totale maximum value.
    /// </summary>
    /// <param name="newItem">The new item</param>
    public void AddProgressItem(ProgressItem newItem)
    {
      // Items added after the form closed start canceled, so late work stops at once.
      progressItems.Add(newItem);

      // Calculate total value
      var total = 0;
      foreach (var item in progressItems)
      {
        total += item.ParentMaximum;
      }
      // The maximum only grows; for items with maxima 40 and 60 it becomes 100, and a later
      // smaller total leaves it unchanged.
      if (total > Maximum) Maximum = total;

      // Copy state from parent to new items
      newItem.IsCanceled = isClosedOrCanceled;
    }

    #region Accessors
    /// <summary>Gets or sets value indicating the maximum value of this processing.</summary>
    public int Maximum
    {
      get { return progressBar.MaxValue; }
      set { progressBar.MaxValue = value; }
    }

    /// <summary>Gets or sets value indicating whether this process is terminated, i.e. closed or canceled.</summary>
    public bool IsClosedOrCanceled { get => isClosedOrCanceled; set => isClosedOrCanceled = value; }
    #endregion

    #region Event handlers
    /// <summary>
    /// Items are only flagged; stopping the work is left to whoever checks IsCanceled.
    /// </summary>
    private void FormEtoProgress_Closing(object sender, CancelEventArgs e)
    {
      foreach (var item in progressItems)
      {
        item.IsCanceled = true;
      }
      isClosedOrCanceled = true;
    }
    #endregion
  }
}
