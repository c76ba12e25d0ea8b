/*
 * Wraps a JsonObject with typed properties over the grid-response keys totalCount, success,
 * singleInfo, error and data. The constructor presets every key except data, so reading Data
 * before setting it throws KeyNotFoundException from the dictionary lookup.
 */
using System;

namespace Nature.Common.Json
{
    class JsonExtGrid : JsonObject
    {
        public JsonExtGrid()
        {
            this.setAttribute("totalCount", 0);
            this.setAttribute("success", true);
            this.setAttribute("singleInfo", "");
            this.setAttribute("error", "");
        }
        public int TotalCount
        {
            // totalCount is stored as a double by the double overload, so it is converted back to
            // int rather than cast.
            get { return Convert.ToInt32(this.getAttribute("totalCount")); }
            set { this.setAttribute("totalCount", value); }
        }
        public bool Success
        {
            get { return (bool)this.getAttribute("success"); }
            set { this.setAttribute("success", value); }
        }
        public string SingleInfo
        {
            get { return (string)this.getAttribute("singleInfo"); }
            set { this.setAttribute("singleInfo", value); }
        }
        public string Error
        {
            get { return (string)this.getAttribute("error"); }
            set { this.setAttribute("error", value); }
        }

        public JsonObject[] Data
        {
            get { return (JsonObject[])this.getAttribute("data"); }
            set { this.setAttribute("data", value); }
        }
    }
}
