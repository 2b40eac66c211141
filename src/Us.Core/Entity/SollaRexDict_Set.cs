/*
 * Dictionary item models: the basic key, name and group, and a full form adding id, sort order and
 * note, with sort as an int.
 */
namespace Us.Core.Entity
{
    /// <summary>
    /// 字典项：键、名称、分组
    /// </summary>
    public class SollaRexDict_Set_Basic
    {
        public string k { get; set; }
        public string name { get; set; }
        public string g { get; set; }
    }

    /// <summary>
    /// 字典项全部字段：另有编号、排序和备注
    /// </summary>
    public class SollaRexDict_Set : SollaRexDict_Set_Basic
    {
        public string id { get; set; }
        public int sort { get; set; }
        public string t { get; set; }
    }
}
