/*
 * Turns DataTable rows into lists of dictionary-entry objects, and turns one DataRow into a
 * column-to-value dictionary. The first two methods map columns by position in a comma-separated
 * name string. Each reads a row's cells through Ext_IsDBNull before assigning them. The third
 * walks the row's table columns, lowercases each name and skips the excluded ones.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Us.Core.Entity;


namespace Us.Standard.UsTools.Core
{
    public class SollaRexDict_SetTools
    {
        /// <summary>
        /// 将DataTble格式数据转化为List[SollaRexDict_Set_Basic]
        /// </summary>
        /// <param name="list">DataTable中_Key,Name,GroupCode字段名</param>
        public static List<SollaRexDict_Set_Basic> SollaRexDataTableToDict(DataTable dt, string list = "k,name,g")
        {
            List<SollaRexDict_Set_Basic> _sollaRexDict_Sets = new List<SollaRexDict_Set_Basic>();
            string[] _FieldList = list.Split(',');
            // "k,name" gives two entries and returns an empty list, so a wrong name string fails
            // silently rather than throwing.
            if (_FieldList.Length !=3)
                return _sollaRexDict_Sets;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                SollaRexDict_Set_Basic temp = new SollaRexDict_Set_Basic()
                {
                    k = dr[_FieldList[0]].Ext_IsDBNull(),
                    name = dr[_FieldList[1]].Ext_IsDBNull(),
                    g = dr[_FieldList[2]].Ext_IsDBNull()
                };
                _sollaRexDict_Sets.Add(temp);
            }
            return _sollaRexDict_Sets;
        }
        /// <summary>
        /// 将DataTble格式数据转化为List[SollaRexDict_Set],所有数据集
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="list">DataTable中_Key,Name,GroupCode,Id,OrderTag,Remark字段名</param>
        public static List<SollaRexDict_Set> SollaRexDataTableToDict_All(DataTable dt, string list = "k,name,g,id,sort,t")
        {
            List<SollaRexDict_Set> _sollaRexDict_Sets = new List<SollaRexDict_Set>();
            string[] _FieldList = list.Split(',');
            if (_FieldList.Length != 6)
                return _sollaRexDict_Sets;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                SollaRexDict_Set temp = new SollaRexDict_Set()
                {
                    k = dr[_FieldList[0]].Ext_IsDBNull(),
                    name = dr[_FieldList[1]].Ext_IsDBNull(),
                    g = dr[_FieldList[2]].Ext_IsDBNull(),
                    id = dr[_FieldList[3]].Ext_IsDBNull(),
                    sort = dr[_FieldList[4]].Ext_IsDBNull().Ext_ToInt(),
                    t = dr[_FieldList[5]].Ext_IsDBNull()

                };
                _sollaRexDict_Sets.Add(temp);
            }
            return _sollaRexDict_Sets;
        }

        /// <summary>
        /// DateTable单行数据转换-根据列名转换为Dictinary
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="RemoveColumn">需要删除的字段列表，小写，逗号分割组成字符串</param>
        /// <returns></returns>
        public static Dictionary<string, object> SollaRexDataTableToDictEntity(DataRow dr, string RemoveColumn = "")
        {
            var _list = new List<string>();
            if (!string.IsNullOrEmpty(RemoveColumn))
            {
                // The exclusion string is lowercased here, so "NAME" still removes a column named
                // "Name". For columns "Id" and "Name" with RemoveColumn "NAME", the result is
                // {"id": value}.
                _list = RemoveColumn.ToLower().Ext_SplitList(",");
            }
            Dictionary<string, object> _dict = new Dictionary<string, object>();
            var _dt = dr.Table;
            var _key = "";
            foreach (DataColumn dc in _dt.Columns)
            {
                _key = dc.ColumnName;
                // Columns with an empty name are skipped rather than producing an empty key.
                if (string.IsNullOrEmpty(_key))
                {
                    continue;
                }

                _key = _key.ToLower();

                //删除排除内容
                if(_list.Contains(_key))
                {
                    continue;
                }

                // Two columns that differ only in case lower to the same key; only the first one
                // met is kept, so Add never throws on a duplicate.
                if (!_dict.ContainsKey(_key))
                {
                    _dict.Add(_key, dr[_key]);
                }
            }
            return _dict;
        }

    }

}
