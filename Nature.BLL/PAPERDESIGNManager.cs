/*
 * Exposes paper design operations as static methods that forward to PAPERDESIGNService in the data
 * layer. Each method is a single pass-through with no shared state and no required call order, so
 * results and failures come straight from the service. SyncPAPERDESIGN is the exception: it turns
 * any exception into a logged error and a false result. Designs are addressed either by their own
 * ID or, through GetpaperDesignBypaperID, by the ID of a paper.
 */
using System;
using System.Collections.Generic;
using Nature.DAL;
using Nature.Common;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 试卷设计Service
    /// </summary>
    public class PAPERDESIGNManager
    {
        /// <summary>
        /// 获取数据库中所有的试卷设计
        /// </summary>
        /// <returns>System.Collections.Generic.List<PAPERDESIGN></returns>
        public static List<PAPERDESIGN> GetAllPaperDesigns()
        {
            return PAPERDESIGNService.GetAllPaperDesigns();
        }

        public static PAPERDESIGN GetPaperDesign(int paperdesignId)
        {
            return PAPERDESIGNService.GetPaperDesign(paperdesignId);
        }

        /// <summary>
        /// 获取模板试卷
        /// </summary>
        public static List<PAPERDESIGN> GetAllPaperDesignsTemplate()
        {
            return PAPERDESIGNService.GetAllPaperDesignsTemplate();
        }

        /// <summary>
        /// Any exception from the sync is caught and logged at ERROR level with the design's
        /// SubjectID, the message and the stack trace. The caller then only sees false, the same
        /// result as a sync the service reported as unsuccessful.
        /// </summary>
        public static bool SyncPAPERDESIGN(PAPERDESIGN design)
        {
            try
            {
                return PAPERDESIGNService.SyncPAPERDESIGN(design);
            }
            catch (Exception ex)
            {
                Nature.Common.Logger.Log( Logger.LEVEL.ERROR,   "SyncPAPERDESIGN", "subjectid:" + design.SubjectID + "异常" + ex.Message+ex.StackTrace);
                return false;
            }
        }

        public static int AddPaperDesign(PAPERDESIGN design)
        {
            return PAPERDESIGNService.AddPaperDesign(design);
        }

        public static bool DelPaperDesign(int paperDesignId)
        {
            return PAPERDESIGNService.DelPaperDesign(paperDesignId);
        }

        public static bool ModifyPaperDesign(PAPERDESIGN design)
        {
            return PAPERDESIGNService.ModifyPaperDesign(design);
        }

        /// <summary>
        /// UpdatePaperDesign(0, design, false) 替代
        /// </summary>
        public static bool UpdatePaperDesign(PAPERDESIGN design)
        {
            // Passes 0 as the ID and false as the flag, while the two-argument overload passes a
            // caller-given ID and true; the service decides what each combination updates.
            return PAPERDESIGNService.UpdatePaperDesign(0, design, false);
        }

        public static bool UpdatePaperDesign(int PaperDesignID, PAPERDESIGN design)
        {
            return PAPERDESIGNService.UpdatePaperDesign(PaperDesignID, design, true);
        }

        public static bool ModifyPaperDesign2(PAPERDESIGN design)
        {
            return PAPERDESIGNService.ModifyPaperDesign2(design);
        }

        public static bool ModifyTemplete(int paperdesignID)
        {
            return PAPERDESIGNService.ModifyTemplete(paperdesignID);
        }

        public static PAPERDESIGN GetpaperDesignBypaperID(int paperid)
        {
            return PAPERDESIGNService.GetpaperDesignBypaperID( paperid);
        }

        public static  bool ModifyTimeAllocated(int paperid, int timeAllocated)
        {
            return Nature.DAL.PAPERDESIGNService.ModifyTimeAllocated(paperid, timeAllocated);
        }
    }
}
