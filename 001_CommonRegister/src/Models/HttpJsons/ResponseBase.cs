/*
 * Reply envelope with Code and Msg on every response; Data is typed as T in ResponseDataBase and
 * as object in ResponseData.
 */
namespace CommonRegister.Models.HttpJsons
{
    public class ResponseBase
    {
        public int    Code { get; set; }
        public string Msg  { get; set; }
    }

    public class ResponseDataBase<T> : ResponseBase
    {
        public T Data { get; set; }
    }

    public class ResponseData : ResponseBase
    {
        public object Data { get; set; }
    }
}
