/*
 * Wraps data with a message and an error flag. Fail still carries data, unlike Result.Failure.
 */
namespace Application.Core
{
    public class Response<T>
    {
        public T Data { get; set; }
        public string Message { get; set; }
        public bool Error { get; set; }

        public static Response<T> Ok(T data, string msg) => new Response<T> { Data = data, Message = msg, Error = false };
        public static Response<T> Fail(T data, string msg) => new Response<T> { Data = data, Message = msg, Error = true };
    }
}
