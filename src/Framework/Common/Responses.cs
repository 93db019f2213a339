/*
 * The JSON envelope every endpoint answers in: a status code, a message and, for successes, the
 * data. ExecuteFunction sends a Response subclass as it stands and wraps any other result in
 * ResponseObject.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace GALREVAN.Framework.Common.Responses
{
    public class Response
    {
        public Response(HttpStatusCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public HttpStatusCode Code { get; set; }

        public string Message { get; set; }
    }

    public class ResponseObject<T> : Response
    {
        /// <summary>
        /// Every data-carrying answer reports OK with the message Success. ExecuteFunction builds
        /// the error answers from the plain Response.
        /// </summary>
        public ResponseObject(T data) : base(HttpStatusCode.OK, "Success")
        {
            Data = data;
        }

        public T Data { get; set; }
    }

    /// <summary>
    /// Adds no members. It only names the paged shape so an action can return it as a ready
    /// Response.
    /// </summary>
    public class ResponsePagination<T> : ResponseObject<Pagination<T>>
    {
        public ResponsePagination(Pagination<T> data) : base(data)
        {
        }
    }

    public class ResponseDeleteModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    public class ResponseDelete : ResponseObject<ResponseDeleteModel>
    {
        public ResponseDelete(ResponseDeleteModel data) : base(data)
        {
        }
    }

    public class ResponseDeleteMulti : ResponseObject<List<Guid>>
    {
        public ResponseDeleteMulti(List<Guid> data) : base(data)
        {
        }
    }
}
