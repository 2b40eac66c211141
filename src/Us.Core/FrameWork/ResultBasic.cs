/*
 * Result types of the framework: ResultBasic carries a result code and a message, and APIResult adds
 * the data. A new result holds 0, which the callers return unchanged when every check passes; they
 * set -1 or another negative code on failure.
 */
namespace Us.Core.FrameWork
{
    public class ResultBasic
    {
        public int result { get; set; }
        public string msg { get; set; }
    }

    public class APIResult : ResultBasic
    {
        public object data { get; set; }
    }
}
