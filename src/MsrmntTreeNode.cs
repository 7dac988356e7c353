/*
 * Holds one measurement entry of a tree view and fills it through UpdateNode, either from a live
 * measurement object or from a database row. Descr, Label, Code, Clr, Value and LineWeight route
 * their setters through SetField, which raises PropertyChanged and sets IsModified only when the
 * value actually changes. The other properties are plain stores. ParentId and Pos are assigned
 * here but declared in the base class.
 */
using exnLib;
using HostServices;
using ILVSLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace cyreLor
{
    public class MsrmntTreeNode : MsrmntTreeNodeBase, IMsrmntTreeNode, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; set; }

        public Guid SheetId { get; set; }

        public Guid OwnerId { get; set; }

        private string m_Descr;
        public string Descr
        {
            get
            {
                return m_Descr;
            }
            set
            {
                SetField(ref m_Descr, value, "Descr");
            }
        }

        private string m_Label;
        public string Label
        {
            get
            {
                return m_Label;
            }
            set
            {
                SetField(ref m_Label, value, "Label");
            }
        }

        private string m_Code;
        public string Code
        {
            get
            {
                return m_Code;
            }
            set
            {
                SetField(ref m_Code, value, "Code");
            }
        }

        public int NodeType { get; set; }

        private int m_Clr;
        public int Clr
        {
            get
            {
                return m_Clr;
            }
            set
            {
                SetField(ref m_Clr, value, "Clr");
            }
        }

        public int Visible { get; set; }

        private double m_Value;
        public double Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                SetField(ref m_Value, value, "Value");
            }
        }

        public int MsrmntType { get; set; }

        public Guid CategId { get; set; }

        public Guid CustomMsrmntId { get; set; }

        public string Comments { get; set; }

        public bool Locked { get; set; }

        private int m_LineWeight;
        public int LineWeight
        {
            get
            {
                return m_LineWeight;
            }
            set
            {
                SetField(ref m_LineWeight, value, "LineWeight");
            }
        }

        /// <summary>
        /// Unlike the fields above, LineMode, LineWidth, LinePosition and LineColorTransparency
        /// bypass SetField, so changing them neither raises PropertyChanged nor sets IsModified.
        /// </summary>
        private int m_LineMode;
        public int LineMode
        {
            get
            {
                return m_LineMode;
            }
            set
            {
                if (value != m_LineMode)
                {
                    m_LineMode = value;
                }
            }
        }

        private double m_LineWidth;
        public double LineWidth
        {
            get
            {
                return m_LineWidth;
            }
            set
            {
                if (value != m_LineWidth)
                {
                    m_LineWidth = value;
                }
            }
        }

        private int m_LinePosition;
        public int LinePosition
        {
            get
            {
                return m_LinePosition;
            }
            set
            {
                if (value != m_LinePosition)
                {
                    m_LinePosition = value;
                }
            }
        }

        private int m_LineColorTransparency;
        public int LineColorTransparency
        {
            get
            {
                return m_LineColorTransparency;
            }
            set
            {
                if (value != m_LineColorTransparency)
                {
                    m_LineColorTransparency = value;
                }
            }
        }

        /// <summary>
        /// Set to true by every SetField call that changes a value; nothing in this class resets
        /// it.
        /// </summary>
        public bool IsModified { get; set; }

        /// <summary>
        /// Fills the node from the measurement object when drMsrmnt is null, and otherwise from the
        /// row's columns, using msrmnt there only to look up visibility. In both paths Code becomes
        /// empty and NodeType is NodeIsMsrmnt. CustomMsrmntId is only set from a row, so the object
        /// path leaves its earlier value.
        /// </summary>
        public virtual void UpdateNode(IMsrmntBase msrmnt, DataRow drMsrmnt)
        {
            if (drMsrmnt == null)
            {
                Id = msrmnt.MSRMNTGID;
                ParentId = msrmnt.ObjParentGID;
                SheetId = msrmnt.MSRMNTDRNGGID;
                OwnerId = msrmnt.MSRMNTOwnerGID;
                Descr = msrmnt.MSRMNTDescr;
                Code = "";
                Pos = msrmnt.ObjPos;
                NodeType = MsrmntTreeNodeType.NodeIsMsrmnt;
                Clr = msrmnt.MSRMNTColor;
                // Visible is 1 only when the measurement has a layer that is not frozen, and 0
                // otherwise.
                Visible = (msrmnt == null || msrmnt.MSRMNTLayer == null || msrmnt.MSRMNTLayer.Frozen) ? 0 : 1;
                Value = msrmnt.MSRMNTValue;
                MsrmntType = msrmnt.MSRMNTType;
                Comments = msrmnt.MSRMNTComments;
                CategId = msrmnt.MSRMNTMCGID;
                Label = msrmnt.MSRMNTLabel;
            }
            else
            {
                // Each Guid column must hold a GUID string; a DBNull value converts to an empty
                // string, which the Guid constructor rejects with FormatException.
                Id = new Guid(drMsrmnt["MSRMNTGID"].ToString());
                ParentId = new Guid(drMsrmnt["ObjParentGID"].ToString());
                SheetId = new Guid(drMsrmnt["MSRMNTDRNGGID"].ToString());
                OwnerId = new Guid(drMsrmnt["MSRMNTOwnerGID"].ToString());
                Descr = drMsrmnt["MSRMNTDescr"].ToString();
                Code = "";
                Pos = drMsrmnt["ObjPos"].o2i(0);
                NodeType = MsrmntTreeNodeType.NodeIsMsrmnt;
                Clr = drMsrmnt["MSRMNTColor"].o2i(0);

                if (msrmnt != null && msrmnt.MSRMNTLayer != null)
                {
                    // The layer is found in the measurement layer's document by an MSRMNTGID
                    // extended property that matches Id; if none matches, Visible keeps its
                    // previous value.
                    vdLayer lr = vdDocumentExt.GetLayerOnXProp(msrmnt.MSRMNTLayer.Document, "MSRMNTGID", Id.ToString());
                    if (lr != null) Visible = lr.Frozen ? 0 : 1;
                }
                else
                    Visible = 0;
                Value = drMsrmnt["MSRMNTValue"].o2d();
                MsrmntType = drMsrmnt["MSRMNTType"].o2i(0);
                Comments = drMsrmnt["MSRMNTComments"].ToString();
                CategId = new Guid(drMsrmnt["MSRMNTMCGID"].ToString());
                CustomMsrmntId = new Guid(drMsrmnt["MSRMNTCustomMeasurementGID"].ToString());
                Label = drMsrmnt["MSRMNTLabel"].ToString();
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores value and returns true only when EqualityComparer&lt;T&gt;.Default reports a
        /// difference. The event is raised before IsModified is set, so handlers still see the old
        /// flag. Example: setting Descr from "A" to "A" returns false, raises no event and leaves
        /// IsModified untouched; setting it from "A" to "B" returns true.
        /// </summary>
        public bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            IsModified = true;
            return true;
        }
    }
}
