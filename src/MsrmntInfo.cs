/*
 * Lets the user draw a temporary polyline on the auxiliary layer, then shows information about it
 * in a dialog. Execute swaps in its own context menu, turns on aux mode and recording, and runs
 * the polyline command; in area mode it also closes the polyline and uses an area hatch. The
 * finally block puts back the previous menu and switches these modes off, whatever the command
 * returned. The dialog gets the polyline's info lines, built with the sheet's decimal count, and
 * the polyline is deleted once the dialog closes.
 */
using System;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using exnLib;
using System.Windows.Forms;
using DevExpress.XtraBars;
using System.ComponentModel;
using ILVSLib;


namespace cyreLor
{
    /// <summary>
    /// Gets information about selected area
    /// </summary>
    public class MsrmntInfo : IDrngAction
    {
        private IDrngControl m_DrngControl;
        private PopupMenu m_PopupMenu;

        public vdDocument vdDoc { get { return m_DrngControl.vdFrmdCtrl.BaseControl.ActiveDocument; } }

        /// <summary>
        /// Creates an instance of MsrmntInfo class
        /// </summary>
        /// <param name="drngControl"></param>
        public MsrmntInfo(IDrngControl drngControl)
        {
            m_DrngControl = drngControl;
            Init();
        }

        private vdPolyline m_Pl = null;


        private void Init()
        {
            // PopupMenu
            m_PopupMenu = new PopupMenu(m_DrngControl.BarManager);
            m_PopupMenu.AddItem(m_DrngControl.BarManager.GetItem(BarMngrItem.iMeasurementDel));
            m_PopupMenu.AddItem(m_DrngControl.BarManager.GetItem(BarMngrItem.iMeasurementStop));
            m_PopupMenu.AddItem(m_DrngControl.BarManager.GetItem(BarMngrItem.iMeasurementOsnapSettings)).BeginGroup = true;
            m_PopupMenu.BeforePopup += M_PopupMenu_BeforePopup;
        }

        private void M_PopupMenu_BeforePopup(object sender, CancelEventArgs e)
        {
            // The delete and undo items are enabled again each time, just before the menu opens.
            m_DrngControl.BarManager.GetItem(BarMngrItem.iMeasurementDel).Enabled = true;
            m_DrngControl.BarManager.GetItem(BarMngrItem.iMeasurementUndo).Enabled = true;
        }


        /// <summary>
        /// Executes the measurement selected or area selected
        /// </summary>
        /// <param name="doWhat"></param>
        /// <returns></returns>
        public bool Execute(string doWhat)
        {
            // Any value other than the exact string AREA draws an open polyline.
            bool isArea = doWhat == "AREA";

            PopupMenuBase popup = m_DrngControl.BarManager.GetPopupContextMenu(m_DrngControl.vdFrmdCtrl);
            try
            {
                m_DrngControl.SetAuxAction(true);
                m_DrngControl.SetActiveLayer(vdDoc.GetLayer(SpecialLayers.AUX, true));
                m_DrngControl.SetRecording(true);
                m_DrngControl.BarManager.SetPopupContextMenu(m_DrngControl.vdFrmdCtrl, m_PopupMenu);

                if (isArea)
                    vdDoc.SetAreaHatch(vdDoc.ActiveLayer.PenColor, true);

                // If the polyline command returns false, the method returns false without showing
                // the dialog; the finally block still restores the settings.
                if (!vdDoc.CommandAction.CmdPolyLine(null))
                    return false;
                
                // The new polyline is taken to be the last entity of the active layout.
                m_Pl = vdDoc.ActiveLayOut.Entities.Last as vdPolyline;
                if (isArea)
                {
                    m_Pl.Flag = VdConstPlineFlag.PLFLAG_CLOSE;
                    m_Pl.Update();
                    vdDoc.Redraw(true);
                }
            }
            finally
            {
                m_DrngControl.BarManager.SetPopupContextMenu(m_DrngControl.vdFrmdCtrl, popup);
                m_DrngControl.SetRecording(false);
                m_DrngControl.SetAuxAction(false);
                if (isArea)
                    vdDoc.ResetAreaHatch();
            }
            using (MsrmntInfoFrm frmMsrmntInfo = new MsrmntInfoFrm(Guid.Empty, m_Pl.GetInfo(vdDoc.DrawingPropsOfSheet(m_DrngControl.Proj).DecimalsNo)))
            {
                frmMsrmntInfo.ShowDialog();
                m_Pl.Delete();
            }
            return true;
        }

        /// <summary>
        /// Handles mouse down
        /// </summary>
        /// <param name="e"></param>
        /// <param name="cancel"></param>
        /// <returns></returns>
        public bool HandleMouseDown(MouseEventArgs e, ref bool cancel)
        {
            // Right clicks are marked cancelled; the method returns true for every button.
            if (e.Button == MouseButtons.Right)
                cancel = true;
            return true;
        }
    }
}
