/*
 * Carries a task result: a code, an attached object, and done and total counts from which Percent
 * is derived.
 */
namespace CommonRegister.Models
{
    internal class RunInfo
    {
        public RunInfo()
        { }

        public RunInfo(int code = 0, object obj = null, int succeedOrDoneCount = 0, int totalcount = 0)
        {
            Code = code;
            SucceedOrDoneCount = succeedOrDoneCount;
            TotalCount = totalcount;
            Obj = obj;
        }

        public int Code { get; set; }
        public int SucceedOrDoneCount { get; set; }
        public int TotalCount { get; set; }
        /// <summary>
        /// For example, 3 of 4 gives 75. With TotalCount 0, the double division gives NaN or
        /// infinity instead of throwing.
        /// </summary>
        public double Percent { get { return (double)SucceedOrDoneCount / (double)TotalCount * 100; } }
        public object Obj { get; set; }
    }
}
