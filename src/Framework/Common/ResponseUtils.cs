/*
 * Builds the delete answers: one record's id with a name, or the list of deleted ids, each wrapped
 * as a success ResponseObject.
 */
using GALREVAN.Framework.Common.Responses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALREVAN.Framework.Common
{
    public static class ResponseUtils
    {
        public static ResponseDelete CreateReponseDelete(Guid id, string name)
        {
            return new ResponseDelete(new ResponseDeleteModel { Id = id, Name = name });
        }

        public static ResponseDeleteMulti CreateReponseDeleteMulti(IEnumerable<Guid> ids)
        {
            return new ResponseDeleteMulti(ids.ToList());
        }
    }
}
