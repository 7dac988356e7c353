// Stand-in for ILVSLib (the maker's UI and VectorDraw helper library): message boxes with resource
// texts, the dialog base, the progress window, notifications and the conversions the module calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using ILStandardLIB;
using VectorDraw.Professional.vdPrimaries;

namespace ILVSLib
{
    public static class ilLIB
    {
        static readonly Random m_Random = new Random();
        static string LayoutsFile { get { return Path.Combine(ilStandardLIB.ExecutingAssemblyFolder, "Layouts.txt"); } }

        public static bool DevMode { get { return false; } }

        /// <summary>Throws for what should not happen.</summary>
        public static void ThrowExceptionSNH(string msg) { throw new InvalidOperationException(msg); }

        public static void MessageExceptionRsrc(string key) { throw new Exception(ilStandardLIB.RsrcMngr.GetStrRsrc(key)); }

        public static void MsgBoxRsrc(string key, bool isError)
        {
            MessageBox.Show(ilStandardLIB.RsrcMngr.GetStrRsrc(key), Application.ProductName, MessageBoxButtons.OK,
                isError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }

        public static Color GetRandomColor()
        {
            return Color.FromArgb(255, m_Random.Next(256), m_Random.Next(256), m_Random.Next(256));
        }

        public static int ToInt(string s) { return s.s2i(0); }

        /// <summary>The chosen file, or "" when cancelled; a file open elsewhere is refused with the rsrcKey message.</summary>
        public static string GetFileToSave(string filter, string defaultFile, string rsrcKey)
        {
            using (var dlg = new SaveFileDialog { Filter = filter, FileName = defaultFile })
                while (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        if (File.Exists(dlg.FileName))
                            File.Open(dlg.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                        return dlg.FileName;
                    }
                    catch (IOException)
                    {
                        MsgBoxRsrc(rsrcKey, true);
                    }
                }
            return string.Empty;
        }

        public static void OpenFile(string fileName) { Process.Start(fileName); }

        /// <summary>Places the form as it was saved under key.</summary>
        public static void RestoreControlLayout(Form frm, string key)
        {
            if (!File.Exists(LayoutsFile))
                return;
            var line = File.ReadAllLines(LayoutsFile).FirstOrDefault(l => l.StartsWith(key + "="));
            if (line == null)
                return;
            var v = line.Substring(key.Length + 1).Split(';').Select(int.Parse).ToArray();
            frm.StartPosition = FormStartPosition.Manual;
            frm.Bounds = new Rectangle(v[0], v[1], v[2], v[3]);
        }

        public static void SaveControlLayout(Form frm, string key, object options)
        {
            var lines = File.Exists(LayoutsFile) ? File.ReadAllLines(LayoutsFile).Where(l => !l.StartsWith(key + "=")).ToList() : new List<string>();
            var b = frm.Bounds;
            lines.Add(string.Format("{0}={1};{2};{3};{4}", key, b.X, b.Y, b.Width, b.Height));
            File.WriteAllLines(LayoutsFile, lines);
        }
    }

    public static class MsgsConsts
    {
        public const string XLSFileFilter = "Excel files (*.xlsx)|*.xlsx";
    }

    /// <summary>Dialog base: an OK/Cancel panel at the bottom.</summary>
    public class ilFormDialog : Form
    {
        protected PanelControl pcDialog = new PanelControl { Dock = DockStyle.Bottom, Height = 43 };
        protected SimpleButton btnOk = new SimpleButton { Text = "OK", DialogResult = DialogResult.OK };
        protected SimpleButton btnCancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
        protected ToolTipController ttcCommon = new ToolTipController();
        public Guid OperationId { get; private set; }

        public ilFormDialog()
        {
            pcDialog.Controls.Add(btnOk);
            pcDialog.Controls.Add(btnCancel);
            Controls.Add(pcDialog);
        }

        public ilFormDialog(Guid operationId) : this() { OperationId = operationId; }

        /// <summary>Right-aligns OK and Cancel in the panel; with setDefault they answer Enter and Esc.</summary>
        protected void AdjustStandardButtonsPositions(bool setDefault)
        {
            btnCancel.Location = new Point(pcDialog.Width - btnCancel.Width - 8, 8);
            btnOk.Location = new Point(btnCancel.Left - btnOk.Width - 8, 8);
            if (setDefault)
            {
                AcceptButton = btnOk;
                CancelButton = btnCancel;
            }
        }

        /// <summary>Gives the container's controls (the form's, when none is given) the common tool tip font.</summary>
        protected void PrepareControls(Control container, object images, object toolTips)
        {
            if (ttcCommon.Appearance.Options.UseFont)
                foreach (Control c in (container ?? this).Controls)
                    c.Font = ttcCommon.Appearance.Font;
        }
    }

    public delegate int ProgressCallback(ilWaitFrm sender, ref object cbData);

    /// <summary>The progress window: a message and a Cancel button.</summary>
    public class ilWaitFrm : Form
    {
        readonly Label m_Msg = new Label { Dock = DockStyle.Fill };
        public Button ButtonCancel { get; } = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom, Visible = false };

        public ilWaitFrm()
        {
            Controls.Add(m_Msg);
            Controls.Add(ButtonCancel);
            Size = new Size(400, 120);
        }

        /// <summary>Shows the message and lets the window answer a click.</summary>
        public string Msg
        {
            get { return m_Msg.Text; }
            set { m_Msg.Text = value; Application.DoEvents(); }
        }

        /// <summary>Shows the window while cb runs, then closes it; cb's result.</summary>
        public static int ShowProgress(ProgressCallback cb, ref object cbData)
        {
            using (var frm = new ilWaitFrm())
            {
                frm.Show();
                return cb(frm, ref cbData);
            }
        }
    }

    public interface INotificationMessage { }

    public enum NotificationClientClass { DataModifications, mi2dMeasurements, clsMsrmntsTree }

    public interface INotificationClient
    {
        Guid NtfctnClientId { get; }
        Guid NtfctnGroupId { get; }
        NotificationClientClass NtfctnClass { get; }
        bool HandleNotification(INotificationMessage message);
    }

    public static class ObjectExt
    {
        public static int o2i(this object o, int def)
        {
            int i;
            return o != null && int.TryParse(o.ToString(), out i) ? i : def;
        }
        public static double o2d(this object o)
        {
            double d;
            return o != null && double.TryParse(o.ToString(), out d) ? d : 0;
        }
        public static string o2s(this object o) { return o == null ? string.Empty : o.ToString(); }
        public static Guid o2g(this object o)
        {
            Guid g;
            return o != null && Guid.TryParse(o.ToString(), out g) ? g : Guid.Empty;
        }
    }

    public static class vdPrimaryExt
    {
        public static string GetXPropStr(vdPrimary prim, string name)
        {
            object v;
            return prim.XProperties.TryGetValue(name, out v) && v != null ? v.ToString() : string.Empty;
        }
    }
}

namespace ILVSLib.Notifications
{
    public static class NotificationsManager
    {
        static readonly List<INotificationClient> m_Clients = new List<INotificationClient>();

        public static void AddNotificationClient(INotificationClient client) { m_Clients.Add(client); }
        public static void RemoveNotificationClient(INotificationClient client) { m_Clients.Remove(client); }

        /// <summary>Delivers the message now to every client registered when it is sent.</summary>
        public static void SendNotification(INotificationMessage message)
        {
            foreach (var client in m_Clients.ToList())
                client.HandleNotification(message);
        }
    }

    public enum MeasurementNotificationCode { SaveMeasurement }
    public class MeasurementNotificationMessage : INotificationMessage
    {
        public MeasurementNotificationMessage(Guid projId) { ProjId = projId; }
        public Guid ProjId { get; private set; }
        public MeasurementNotificationCode Code { get; set; }
        public Guid MsrmntGID { get; set; }
    }

    public enum DrawingNotificationCode { DocMustBeSaved }
    public class SheetSpecNtfMsg { public object DocCtrl { get; set; } }
    public class SheetNotificationMessage : INotificationMessage
    {
        public SheetNotificationMessage(DrawingNotificationCode code, Guid projId, SheetSpecNtfMsg info) { Code = code; ProjId = projId; Info = info; }
        public DrawingNotificationCode Code { get; private set; }
        public Guid ProjId { get; private set; }
        public SheetSpecNtfMsg Info { get; private set; }
    }

    public enum ProjectViewNotificationCode { SetItemVisible, ProjectDataLoaded, UpdateShowLockedProjectMngmntData, FocusToNode }
    public class pncFocusNodeInfo
    {
        public Guid FocusToNodeId { get; set; }
        public object UndoInfo { get; set; }
    }
    public class ProjectViewNotificationMessage : INotificationMessage
    {
        public ProjectViewNotificationMessage(ProjectViewNotificationCode code, Guid projId, object data = null) { Code = code; ProjId = projId; Data = data; }
        public ProjectViewNotificationCode Code { get; private set; }
        public Guid ProjId { get; private set; }
        public object Data { get; private set; }
    }

    public enum ProjectDomainNotificationCode { FlushCachedData, DataChanged, Recalculate }
    public class ProjectDomainNotificationMessage : INotificationMessage
    {
        public ProjectDomainNotificationMessage(ProjectDomainNotificationCode code, Guid projId) { Code = code; ProjId = projId; }
        public ProjectDomainNotificationCode Code { get; private set; }
        public Guid ProjId { get; private set; }
    }
}
