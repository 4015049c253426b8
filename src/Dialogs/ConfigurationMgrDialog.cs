/*
 * Turns a V1 answer into rows of the shared grid and back. The constructor adds one row per
 * affectation, with the names of its wall types and its wall count, and stores the affectation
 * itself in the row's Tag. ReadRows copies each row's chosen wall type and checkbox into that
 * data, and ApplyDatas then passes the whole answer to its Apply.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SoldaRix.Datas;
using WallAffectationData = SoldaRix.Datas.SoldaRixWallAffectationsDatas.WallAffectationData;


namespace SoldaRix.Dialogs
{
    /// <summary>
    /// Modeless manager of the server's V1 answer (WallConfiguration, ExWallConfiguration): one
    /// row per affectation, applied through the shared apply task.
    /// </summary>
    public class ConfigurationMgrDialog : ConfigurationMgrBaseDialog
    {
        private SoldaRixWallAffectationsDatas mDatas;

        protected override void ReadRows()
        {
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                WallAffectationData data = (WallAffectationData)row.Tag;
                // This is -1 when the combo cell has no value, as in rows that have no wall types.
                data.CurrentWallType = RowWallType(row);
                data.Compute = RowCompute(row);
            }
        }

        protected override void ApplyDatas(ProgressBarDialog progress)
        {
            // An answer with no affectations produced no rows, so there is nothing to apply.
            if (mDatas.WallAffectationDatas != null)
                mDatas.Apply(mDocument, progress, 0);
        }

        protected override int RowType(DataGridViewRow row)
        {
            return (int)((WallAffectationData)row.Tag).Type;
        }

        protected override void ForgetDialog()
        {
            // The identity check keeps a different manager stored on the application from being
            // cleared when this one closes.
            if (SoldaRixApplication.App.CurrentConfigurationMgrDialog == this)
                SoldaRixApplication.App.CurrentConfigurationMgrDialog = null;
        }

        #region Constructors
        public ConfigurationMgrDialog(SoldaRixWallAffectationsDatas datas, SoldaRixDocument document) : base(document)
        {
            mDatas = datas;
            // With no affectations, the grid stays empty but the manager still opens.
            if (mDatas.WallAffectationDatas == null)
                return;
            foreach (WallAffectationData data in mDatas.WallAffectationDatas)
            {
                List<string> wallTypes = new List<string>();
                if (data.WallTypes != null && mDatas.WallTypeDatas != null)
                {
                    foreach (SoldaRixWallAffectationsDatas.WallTypeData wallType in data.GetWallTypes(mDatas))
                        wallTypes.Add(wallType.Name);
                }
                // Counted from GetWallInfos against the document's building analyser, and 0 when
                // the affectation lists no walls.
                int wallCount = data.Walls == null ? 0 : data.GetWallInfos(document.BatimentAnalyser).Count;
                AddRow(data, data.Compute, data.RoomAKind, data.RoomBKind, wallCount, wallTypes, data.CurrentWallType);
            }
        }
        #endregion
    }
}
