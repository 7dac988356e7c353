/*
 * Mediator interface for measurements that also listens for project notifications. IntfcExec
 * handles two actions: building the measurements table, which recalculates through the mediator,
 * and looking up a measurement by its layer; any other action returns null. Subclasses supply
 * MsrmntsDt, which reports an error in this base class, and Refresh, which runs on data-changed
 * and recalculate notifications. Hyperlinks are read from MsrmntsDt and written both there and to
 * the database.
 */
using exnMediatorLib;
using exnMediatorLib.ParameterClasses;
using HostServices;
using ILVSLib;
using ILVSLib.Notifications;
using System.Data;
using System.Linq;
using exnLib;
using System;
using VectorDraw.Professional.vdPrimaries;

namespace cyreLor
{
    public class MsrmntsBaseIntfc : MediatorIntfc, INotificationClient
    {
        protected IProjectDomainExt m_Proj;

        public Guid NtfctnClientId
        {
            // Every instance reports an empty client id; the group id is the project id.
            get { return Guid.Empty; }
        }

        public Guid NtfctnGroupId
        {
            get { return m_Proj.ProjGID; }
        }

        public NotificationClientClass NtfctnClass
        {
            get { return NotificationClientClass.mi2dMeasurements; }
        }

        protected virtual DataTable MsrmntsDt
        {
            get
            {
                // Subclasses must override this; the base reports through ilLIB.ThrowExceptionSNH
                // and returns null.
                ilLIB.ThrowExceptionSNH("MsrmntsDt not defined");
                return null;
            }
        }

        protected DataSet m_DataSet = null;

        #region Constructor

        public MsrmntsBaseIntfc(MediatorBase mediatorBase, IProjectDomainExt proj)
            : base(mediatorBase)
        {
            m_Proj = proj;
            m_DataSet = new DataSet(); // We should not load the data at mediator level because Access database might be not available
            // Registers itself with the notification manager as soon as it is constructed.
            NotificationsManager.AddNotificationClient(this);
        }

        ~MsrmntsBaseIntfc()
        {
            //Notifications are removed in Close Project Command Mediator  
        }


        #endregion

        public override object IntfcExec(ProjMdtrActions actionId, object prms)
        {
            switch (actionId)
            {
                case ProjMdtrActions.BuildMeasurementsTable:
                    DoCalc(prms as CalcMsrmntsPrms);
                    break;
                case ProjMdtrActions.GetMeasurementByLayer:
                    return MsrmntBase.GetMeasurement(m_Proj, prms as vdLayer, m_Proj.OperationId);
            }
            return null;
        }

        protected virtual void Refresh()
        {
        }

        /// <summary>
        /// Only a recalc locks the drawings, flushes cached data and releases the drawings in the
        /// finally block; a plain build skips the lock. If the lock fails, a message is shown and
        /// nothing is calculated, but the finally block still clears the objects in use.
        /// </summary>
        private void DoCalc(CalcMsrmntsPrms prms)
        {
            // Measurement grids should be reloaded after values are calculated
            if (prms.IsRecalc)
                NotificationsManager.SendNotification(new ProjectDomainNotificationMessage(
                    ProjectDomainNotificationCode.FlushCachedData, m_Proj.ProjGID));


            try
            {
                // Check whether manual measurements are available, and recalc measurements values if it is so
                if (prms.IsRecalc && !m_Proj.Services.LockDrawings(m_Proj.ProjGID, true))
                {
                    ilLIB.MsgBoxRsrc("CannotLockDrawings", false);
                }
                else
                {
                    // Figure measurements are calculated for mcmAll and mcmFiguresOnly, and
                    // database measurements for mcmAll and mcmDatabaseOnly; the counts come back
                    // as strings and are added up. For example, 3 from the first call and 2 from
                    // the second give RecalcCount 5. For mcmDatabaseOnly the count is added to
                    // whatever RecalcCount already held.
                    if (prms.CalcMode == MsrmntsCalcMode.mcmAll || prms.CalcMode == MsrmntsCalcMode.mcmFiguresOnly)
                        prms.RecalcCount =
                            ilLIB.ToInt(m_Proj.MdtrExec(ProjMdtrActions.CalcDatabaseMeasurements, prms) as string);
                    
                    if (prms.CalcMode == MsrmntsCalcMode.mcmAll || prms.CalcMode == MsrmntsCalcMode.mcmDatabaseOnly)
                        prms.RecalcCount +=
                            ilLIB.ToInt(
                                m_Proj.MdtrExec(ProjMdtrActions.CalcDatabaseMeasurementsNotOnDrawings, prms) as
                                string);
                    // Only a recalc that changed at least one measurement flushes caches again,
                    // clears the undo lists and tells the user it completed.
                    if (prms.RecalcCount > 0)
                    {
                        if (prms.IsRecalc)
                        {
                            NotificationsManager.SendNotification(new ProjectDomainNotificationMessage(
                                ProjectDomainNotificationCode.FlushCachedData, m_Proj.ProjGID));

                            m_Proj.ProjUI.ClearUndoLists(Guid.Empty); // For some reason BeforeCommandExec is not executed

                            ilLIB.MsgBoxRsrc("RecalculationCompleted", false);
                        }
                    }
                }
            }
            finally
            {
                if (prms.IsRecalc)
                    m_Proj.Services.AppMngmntHostServices.ClearObjectsInUse(
                        new DataItem[] { DataItem.Drawings },
                        new string[] { m_Proj.Services.DocCode(m_Proj.ProjGID, Guid.Empty, Guid.Empty) });
            }
        }


        protected string GetMsrmntHyperlink(Guid msrmntId)
        {
            var dt = MsrmntsDt;

            // Exactly one matching row is needed; no match or several matches give an empty
            // string.
            var r = dt.Select(string.Format("MSRMNTGID = '{0}'", msrmntId));
            if (r.Length == 1)
                return r[0]["MSRMNTHyperlink"].ToString();
            return "";
        }

        /// <summary>
        /// The row in memory is updated and accepted only if exactly one row matches. The database
        /// copy is loaded exclusively by id and saved only if it returns exactly one row. The two
        /// updates do not depend on each other.
        /// </summary>
        protected void StoreMsrmntHyperlink(HyperlinkPrms prms)
        {
            var dt = MsrmntsDt;

            var r = dt.Select(string.Format("MSRMNTGID = '{0}'", prms.Id));
            if (r.Length == 1)
            {
                r[0]["MSRMNTHyperlink"] = prms.Hyperlink;
                dt.AcceptChanges();
            }

            // We need to save hiperlink into Access database also
            var ds =  m_Proj.Services.LoadData(m_Proj.OperationId, null, new[] {DataItem.MsrmntPropsAndLabels},
                                          null, new object[]
                                                    {
                                                        new MsrmntsLoadParams
                                                            {
                                                                MsrmntId = prms.Id
                                                            }
                                                    }, ObjectUseMode.Exclusive, null);
            var aDt = ds.Tables[0];
            if (aDt.Rows.Count == 1)
            {
                aDt.Rows[0]["MSRMNTHyperlink"] = prms.Hyperlink;
                m_Proj.Services.SaveData(m_Proj.OperationId, ds, null, null, null, false, false);
            }
        }


        #region "INotificationClient"

        /// <summary>
        /// Only DataChanged and Recalculate codes on project-domain messages trigger Refresh; every
        /// message returns true.
        /// </summary>
        public virtual bool HandleNotification(INotificationMessage message)
        {
            if (message is ProjectDomainNotificationMessage)
            {
                var m = message as ProjectDomainNotificationMessage;
                switch (m.Code)
                {
                    case ProjectDomainNotificationCode.DataChanged:
                    case ProjectDomainNotificationCode.Recalculate:
                        Refresh();
                        break;
                }
            }
            return true;
        }


        #endregion


    }
}
