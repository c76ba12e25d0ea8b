/*
 * Builds a JSON list of course content items showing how a paper's marks spread across them.
 * GetPaperContent sums each content item's marks from the paper rows. It then walks each course's
 * content hierarchy XML through GetPaperJson, which emits one JsonObject per node in pre-order and
 * adds each leaf's score to PaperValue. Leaf percentages of PaperValue go into leafPercents,
 * BalanceArray forces them to total 100, and they are written back to the leaves in the same
 * order. The instance fields keep accumulating, so a second call on one instance starts from the
 * earlier totals.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Xml;
using System.Drawing;
using System.Web;

using System.Web.SessionState;
using Nature.Common.Json;


namespace Nature.BLL
{
    public class PaperAdjustContentList:IRequiresSessionState
    {
        private Random rdm = new Random();
        /// <summary>
        /// Leaf percentages in leaf order; GetPaperContent fills and balances them.
        /// </summary>
        private ArrayList leafPercents=new ArrayList();
        /// <summary>
        /// Sum of the leaf scores added by GetPaperJson, used as the divisor for every leaf
        /// percentage.
        /// </summary>
        private double PaperValue = 0;
        public string GetPaperContent(DataTable dt, string courseIDs)
        {
            List<JsonObject> contentJsons = new List<JsonObject>();
            JsonObject jo = new JsonObject();
            string xml = null;
            string problemids = null;
            double tempcontentvalue = 0;

            XmlDocument xd = new XmlDocument();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                problemids = problemids + dt.Rows[i]["ProblemID"].ToString()+",";
            }
            // Strips the trailing comma; with no rows, problemids is still null and this throws,
            // so dt needs at least one row.
            problemids = problemids.Substring(0, problemids.Length - 1);
            SortedList tempconvalues = Pro_ConManager.GetTotalproblemValues(problemids);
            Dictionary<int, double> convalues = new Dictionary<int, double>();
            // Each entry's Key is used as a content ID and its Value as a ProblemID filter, and
            // the Mark of every matching row is summed. Example: Key 10 with Value 101, and two
            // rows for problem 101 marked 2 and 3, gives convalues[10] = 5.
            foreach (DictionaryEntry de in tempconvalues)
            {
                DataRow[] drArray = dt.Select("ProblemID=" + de.Value);
                if (drArray.Length > 0)
                {
                    foreach (DataRow dr in drArray)
                    {
                        int key = Convert.ToInt32(de.Key);
                        if (convalues.ContainsKey(key))
                        {
                            convalues[key] = convalues[key] + Convert.ToDouble(dr["Mark"]);
                        }
                        else
                        {
                            convalues.Add(Convert.ToInt32(de.Key), Convert.ToDouble(dr["Mark"]));
                        }
                    }
                }
            }

            Dictionary<int, int> conSums = Pro_ConManager.GetTotalproblems(problemids);


            for (int j = 0; j < courseIDs.Split(',').Length; j++)
            {
                xml = COURSEManager.GetContentHierarchy(Convert.ToInt32(courseIDs.Split(',')[j]));
                // Each course replaces the document held in xd, while contentJsons keeps growing
                // across courses; the totalCount below therefore counts only the last course's
                // top-level nodes.
                xd.LoadXml(xml);
                
                foreach (XmlNode xn in xd.DocumentElement)
                {
                   
                    string blank = "";
                    GetPaperJson(xn, convalues, conSums, contentJsons,blank);
                }
            }
            foreach (JsonObject j in contentJsons)
            {
                if (Convert.ToBoolean(j.getAttribute("leaf")))
                {
                    double leafPercent = 0;
                    // A zero score gives 0 directly. Otherwise, for example, a score of 12 out of
                    // a PaperValue of 40 is 0.3, rounded to 0.30 and scaled to 30.
                    if (j.getAttribute("totalScore").ToString() == "0")
                    {
                        leafPercent = 0;
                    }
                    else
                    {
                        leafPercent = ChinaRound((Convert.ToDouble(j.getAttribute("totalScore")) / PaperValue), 2) * 100;
                    }
                    
                    this.leafPercents.Add(leafPercent);
                }
            }
            // Changes leafPercents in place; the next loop depends on both loops visiting leaves
            // in the same order, so that index k matches.
            BalanceArray(this.leafPercents);

            int k = 0;
            foreach (JsonObject j in contentJsons)
            {
                if (Convert.ToBoolean(j.getAttribute("leaf")))
                {
                    tempcontentvalue = Convert.ToDouble(this.leafPercents[k]);
                    j.setAttribute("contentPercent", tempcontentvalue.ToString());
                    k++;
                }
            }
            jo.setAttribute("totalCount", (double)xd.DocumentElement.ChildNodes.Count);
            jo.setAttribute("data", contentJsons.ToArray());
            // Needs a current HTTP request with session state; the session holds the object list
            // itself, not the JSON string.
            HttpContext.Current.Session["contentJson"] = contentJsons;
            return jo.ToString();
        }
        private JsonObject GetPaperJson(XmlNode node, Dictionary<int, double> conValueDic, Dictionary<int, int> conSumDic, List<JsonObject> jsons, string blank)
        {
            JsonObject jo = new JsonObject();


            // The upper bound of Next is exclusive, so each channel runs from 0 to 254; colours
            // are random for each node and each call.
            int red = rdm.Next(0, 255);
            int yellow = rdm.Next(0, 255);
            int blue = rdm.Next(0, 255);
            Color color = Color.FromArgb(red, yellow, blue);

            if (conValueDic.ContainsKey(Convert.ToInt32(node.Attributes["ID"].Value)))
            {
                double con;
                if (conValueDic.TryGetValue(Convert.ToInt32(node.Attributes["ID"].Value), out con))
                {
                    jo.setAttribute("totalScore", con.ToString());
                }
            }
            else
            {
                jo.setAttribute("totalScore", "0");
            }
            if (conSumDic.ContainsKey(Convert.ToInt32(node.Attributes["ID"].Value)))
            {
                int consum;
                if (conSumDic.TryGetValue(Convert.ToInt32(node.Attributes["ID"].Value), out consum))
                {
                    jo.setAttribute("totalProblem", consum.ToString());
                }
            }
            else
            {
                jo.setAttribute("totalProblem", "0");
            }
            
            jo.setAttribute("contentID", node.Attributes["ID"].Value);
            jo.setAttribute("contentName", blank + node.Attributes["name"].Value);
            jo.setAttribute("contentColor", ColorTranslator.ToHtml(color));
            // Top-level nodes sit under the document element, which IsRootNode accepts, so they
            // get parentID "0"; deeper nodes get their parent's ID.
            if (node.ParentNode != null && !IsRootNode(node.ParentNode))
            {
                jo.setAttribute("parentID", node.ParentNode.Attributes["ID"].Value);
            }
            else
            {
                jo.setAttribute("parentID", "0");
            }

            // Added before its children, so every parent comes before its descendants in the list.
            jsons.Add(jo);
            if (node.HasChildNodes)
            {
                // blank is a local copy, so each level adds two &nbsp; of indent without changing
                // its siblings.
                blank += "&nbsp;&nbsp;";
                jo.setAttribute("leaf", false);
                // Every child is treated as an element with an integer ID attribute and a name
                // attribute; a child without them, such as a text node, makes the attribute access
                // throw.
                foreach (XmlNode xn in node.ChildNodes)
                {
                    GetPaperJson(xn, conValueDic, conSumDic, jsons,blank);
                }
            }
            else
            {
                jo.setAttribute("leaf", true);
                double tempValue = 0;
                if (conValueDic.TryGetValue(Convert.ToInt32(node.Attributes["ID"].Value), out tempValue))
                {
                    
                    PaperValue += tempValue;

                }
            }
            return jo;
        }
        //是否为节点的第一个子节点
        public static bool IsFirstNode(XmlNode node)
        {

            XmlNode previousSibling = null;
            previousSibling = node.PreviousSibling;

            // True when there is no previous sibling, or for a first-level node with exactly one
            // node before it, such as an XML declaration before the root element.
            if (previousSibling == null)
            {
                return true;
            }

            if (IsFirstLevelNode(node) && previousSibling.PreviousSibling==null)
            {
                return true;
            }

            return false;

        }
        //是否为第一级节点
        public static bool IsFirstLevelNode(XmlNode node)
        {
            // The XmlDocument node's Name is "#document", so this is true only for nodes directly
            // under the document; a node with no parent throws.
            if (node.ParentNode.Name == "#document")
            {
                return true;
            }
            return false;
        }

        //是否为根节点
        public static bool IsRootNode(XmlNode node)
        {
            if (IsFirstNode(node) &&IsFirstLevelNode(node))
            {
                return true;
            }
            return false;
        }

        public string space(int count)
        {
            string space = "";
            for (int t = 0; t < count; t++)
            {
                space += "&nbsp;&nbsp;";
            }
            return space;
        }

        public static Double ChinaRound(Double value, int decimals)
        {
            // Non-negative values round half away from zero (0.125 becomes 0.13). Negative values
            // are first shifted up by half a unit, so -0.125 becomes -0.12, toward positive.
            if (value < 0)
                return Math.Round(value + 5 / Math.Pow(10, decimals + 1), decimals, MidpointRounding.AwayFromZero);
            else
                return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        public static void BalanceArray(ArrayList list)
        {
            // Each pass sums the values as ints and finds the first largest. If adding the
            // shortfall from 100 keeps that entry positive, the shortfall is applied and the loop
            // ends; otherwise the entry is set to 0 and the pass repeats. Examples: [30, 30, 41]
            // becomes [30, 30, 40]; [50, 50, 50] zeroes the first 50, leaving [0, 50, 50], which
            // already totals 100; all zeros puts 100 in the first entry; an empty list throws at
            // list[maxIndex].
            bool balanced = false;
            while (!balanced)
            {
                int total = 0;
                int max = 0;
                int maxIndex = 0;
                int shortfall;
                for (int i = 0; i < list.Count; i++)
                {
                    // Convert.ToInt32 rounds doubles to the nearest int, ties to even, so the
                    // 28.999999999999996 produced by 0.29 * 100 counts as 29.
                    if (Convert.ToInt32(list[i]) >max)
                    {
                        max = Convert.ToInt32(list[i]);
                        maxIndex = i;
                    }
                    total += Convert.ToInt32(list[i]);
                }
                shortfall = 100 - total;
                if (Convert.ToInt32(list[maxIndex])+shortfall >0)
                {
                    balanced = true;
                    list[maxIndex] = Convert.ToInt32(list[maxIndex])+shortfall;
                }
                else
                {
                    list[maxIndex] = 0;
                }
            }
        }
    }
}
