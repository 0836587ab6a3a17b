using System.Collections.Generic;
using System.Windows.Forms;
using MelroLor.WPFControls;


namespace MelroLor
{
    /// <summary>
    /// Borderless WinForms window hosting WPF panels. With one panel, its success ends the dialog
    /// with OK and its close with Cancel. With several, success moves to the next page (OK after
    /// the last), back to the previous one, and close cancels.
    /// </summary>
    public class HostForm : Form
    {
        private List<CustomControl> pages;
        private int currentPage;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost1;

        public HostForm(string title)
        {
            InitializeComponent();
            Text = title;
        }

        public void HostControl(CustomControl control)
        {
            control.onSuccess = () => CloseForm(DialogResult.OK);
            control.onClose = () => CloseForm(DialogResult.Cancel);
            this.elementHost1.Child = control;
        }

        public void HostControls(List<CustomControl> controls, int startPage)
        {
            pages = controls;
            foreach (CustomControl page in pages)
            {
                page.onSuccess = OnPageSuccess;
                page.onBack = OnPageBack;
                page.onClose = () => CloseForm(DialogResult.Cancel);
            }
            ShowPage(startPage);
        }

        /// <summary>
        /// Each page is reset by its InitializeUI every time it is shown, not only the first time.
        /// </summary>
        private void ShowPage(int index)
        {
            currentPage = index;
            pages[index].InitializeUI();
            this.elementHost1.Child = pages[index];
        }

        private void OnPageSuccess()
        {
            if (currentPage + 1 < pages.Count)
            {
                ShowPage(currentPage + 1);
            }
            else
            {
                CloseForm(DialogResult.OK);
            }
        }

        /// <summary>
        /// Back on the first page stays where it is.
        /// </summary>
        private void OnPageBack()
        {
            if (currentPage > 0)
            {
                ShowPage(currentPage - 1);
            }
        }

        /// <summary>
        /// Setting DialogResult ends a modal dialog with that result; Close covers a form that was
        /// shown without ShowDialog.
        /// </summary>
        private void CloseForm(DialogResult result)
        {
            this.DialogResult = result;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HostForm));
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.AllowDrop = true;
            resources.ApplyResources(this.elementHost1, "elementHost1");
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // HostForm
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.elementHost1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "HostForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
