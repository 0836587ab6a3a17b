/*
 * Hosts a WPF progress visualizer inside a borderless Windows Forms window while a caller's task
 * runs. When the form is shown, it starts the visualizer, awaits the task, logs any failure and
 * then marks the visualizer complete. The visualizer's close and success events choose the dialog
 * result, and close also cancels the shared token source. Those handlers are detached when the
 * form closes.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using MelroLor.Properties;
using System.Windows.Controls;
using Img = System.Drawing.Image;


namespace MelroLor
{
    public class ProgressForm<T> : Form
    {
        private readonly WPFControls.ProgressVisualizer form;
        /// <summary>
        /// Stays Cancel unless onFormSuccess sets OK; CloseForm copies it into DialogResult.
        /// </summary>
        private DialogResult result;
        private readonly Task<T> taskToAwait;
        private readonly SynchronizationContext syncContext;
        private readonly CancellationTokenSource src;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost1;

        public ProgressForm(ref Task<T> task, CancellationTokenSource src, 
            ref SynchronizationContext context, string formTitle = "")
        {
            taskToAwait = task;
            syncContext = context;
            this.src = src;
            // Must run before HostControl, which puts the visualizer into elementHost1, and
            // elementHost1 is created here.
            InitializeComponent();
            Text = formTitle;
            form = new WPFControls.ProgressVisualizer(formTitle);
            HostControl();
            this.FormClosing += new FormClosingEventHandler(OnClose);
            this.result = DialogResult.Cancel;

            this.Shown += new EventHandler(ProgressForm_Shown);
        }

        /// <summary>
        /// The finally block calls Complete whether the task succeeds, faults or is cancelled, so
        /// the visualizer is not left running.
        /// </summary>
        private async void ProgressForm_Shown(Object sender, EventArgs e)
        {
            try
            {
                await this.syncContext;
                this.form.Start();
                await this.taskToAwait;
            }
            catch (Exception ex)
            {
                // Cancellation also ends up here, since OperationCanceledException derives from
                // Exception.
                ThisAddIn.logger?.Error("Failed to load image", ex);
            }
            finally
            {
                await this.syncContext;
                this.form.Complete();
            }
        }

        private void OnClose(object sender, FormClosingEventArgs e)
        {
            if (form != null)
            {
                // Detaching stops later visualizer events from reaching this form's handlers once
                // it has closed.
                form.onClose -= onFormCancel;
                form.onSuccess -= onFormSuccess;
            }
        }

        public void HostControl()
        {
            this.elementHost1.Child = form;
            this.form.onClose += onFormCancel;
            this.form.onSuccess += onFormSuccess;
            this.result = DialogResult.Cancel;
        }

        #region closing events
        private void onFormCancel()
        {
            this.result = DialogResult.Cancel;
            // The task stops only if its own code observes this token.
            this.src.Cancel();
            this.CloseForm();
        }
        private void onFormSuccess()
        {
            this.result = DialogResult.OK;
            this.CloseForm();
        }
        private void CloseForm()
        {
            this.Close();
            this.DialogResult = this.result;
        }
        #endregion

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
