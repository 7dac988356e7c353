/*
 * Builds the project every test starts from, plus the helpers tests use to drive it. The
 * constructor adds a drawing and a sheet opened in the given mode, then creates the module
 * interface over the project's mediator. Add draws a measurement into that open sheet's document.
 * AddSaved also saves it, writing its measurement document only for non-zero types. Notices
 * collects the notifications sent after the call. Answer runs a call while a timer closes each
 * modal form that opens, and returns the texts those forms showed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using cyreLor;
using exnLib;
using Host;
using ILVSLib;
using ILVSLib.Notifications;
using VectorDraw.Professional.vdObjects;
using Xunit;

// Forms and the notifications manager are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>A project of the host stand-in with one drawing (2 decimals, mm), one open sheet and the module registered.</summary>
    public class TestHost
    {
        public readonly HostProject Proj = new HostProject();
        public readonly Guid DrawingId, SheetId;
        public readonly MsrmntsBaseIntfc Intfc;

        public TestHost(DrawingOperationMode mode = DrawingOperationMode.Drawings2d)
        {
            DrawingId = Proj.AddDrawing(2, "mm");
            SheetId = Proj.AddSheet(DrawingId, "Sheet 1", mode, true);
            Intfc = new MsrmntsBaseIntfc(Proj.Mediator, Proj);
        }

        /// <summary>
        /// Looks up the open document by the sheet id string on every access, so it reflects the
        /// sheet as currently open.
        /// </summary>
        public vdDocument Doc { get { return Proj.GetOpenDoc(SheetId.ToString()); } }

        public MsrmntBase Add(string descr, int type = 1, MsrmntClassType mct = MsrmntClassType.MsrmntDrng, MsrmntBase.MsrmntCallbackFunc cb = null)
        {
            // The measurement is created on the fixture's open sheet and drawn into Doc; cb may be
            // null.
            return MsrmntBase.AddMeasurement(Proj.OperationId, Proj, SheetId, SheetId, mct, "Msrmnt", cb, Doc, type, descr);
        }

        public MsrmntBase AddSaved(string descr, int type = 1, MsrmntClassType mct = MsrmntClassType.MsrmntDrng)
        {
            var m = Add(descr, type, mct);
            // Type 0 measurements are saved without their measurement document; other tests depend
            // on this split.
            m.Save(new MsrmntSaveParams { SaveMeasurementDoc = type != 0 });
            return m;
        }

        /// <summary>Starts recording the notices sent from now on.</summary>
        public static List<INotificationMessage> Notices()
        {
            // The recorder goes to the static manager, and its live list is returned, so messages
            // sent later appear in the caller's list.
            var rec = new NoticeRecorder();
            NotificationsManager.AddNotificationClient(rec);
            return rec.Messages;
        }

        class NoticeRecorder : INotificationClient
        {
            public readonly List<INotificationMessage> Messages = new List<INotificationMessage>();
            public Guid NtfctnClientId { get { return Guid.Empty; } }
            public Guid NtfctnGroupId { get { return Guid.Empty; } }
            public NotificationClientClass NtfctnClass { get { return NotificationClientClass.DataModifications; } }
            /// <summary>
            /// Accepts every message and reports it handled.
            /// </summary>
            public bool HandleNotification(INotificationMessage message) { Messages.Add(message); return true; }
        }

        /// <summary>
        /// Rows.Find looks up by primary key and returns null when the row is absent, which tests
        /// use to check deletion.
        /// </summary>
        public DataRow Row(Guid id) { return Proj.Store.Tables[HostProject.Measurements].Rows.Find(id); }

        /// <summary>
        /// Runs call while a timer answers each modal dialog it opens, as a person would; the texts
        /// the dialogs showed.
        /// </summary>
        public static List<string> Answer(DialogResult answer, Action call)
        {
            // A Windows Forms timer ticks on the UI thread, which the modal dialog's own message
            // loop keeps pumping while call blocks.
            var shown = new List<string>();
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // Copies the list first, because closing forms changes OpenForms during the
                    // loop.
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Forms with a private msgbox_text field report that text; other forms
                        // report their text boxes' contents joined by newlines.
                        var text = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        shown.Add(text != null ? (string)text.GetValue(f) : string.Join("\n", f.Controls.OfType<TextBox>().Select(t => t.Text)));
                        // Setting DialogResult on a modal form closes it with that result.
                        f.DialogResult = answer;
                    }
                };
                // Started just before call, so it runs only during the call; using disposes it
                // afterwards.
                timer.Start();
                call();
            }
            return shown;
        }
    }
}
