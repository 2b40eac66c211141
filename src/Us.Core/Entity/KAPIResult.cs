namespace Us.Core.Entity
{
    /// <summary>
    /// 接口返回：result 为 0 表示成功，负数为错误代码
    /// </summary>
    public class KAPIResult
    {
        public int result { get; set; }
        public object data { get; set; }
        public string msg { get; set; }
    }
}
