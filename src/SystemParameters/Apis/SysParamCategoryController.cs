/*
 * Exposes versioned HTTP endpoints for listing, reading, creating, updating and deleting system
 * parameter categories. Each action hands its work to ExecuteFunction from the base controller as
 * a lambda that receives the request user and an optional application id. Every lambda resolves
 * one application id, falling back to the user's own application when none is supplied, and passes
 * it to each repository call so every call is scoped to it. Writes map incoming models onto
 * category entities, then overwrite the application id and other key fields before saving with the
 * user's id.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GALREVAN.Dictionary.Business;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

#pragma warning disable CA2007
namespace GALREVAN.Dictionary.SystemParameters.Apis
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/sys-param-categories")]
    [ApiController]
    public class SysParamCategoryController : ApiControllerBase
    {
        /// <summary>
        /// Injected through the constructor; it serves every action in this controller.
        /// </summary>
        private readonly ISysParamCategoryRepository _sysParamCategoryRepository;
        public SysParamCategoryController(ISysParamCategoryRepository sysParamCategoryRepository, ILogger<SysParamCategoryController> logger) :
            base(logger)
        {
            _sysParamCategoryRepository = sysParamCategoryRepository;
        }

        [HttpGet]
        [ProducesResponseType(typeof(ResponsePagination<SysParamCategoryModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> GetAll([FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery]string sort = "", [FromQuery] string filter = "{ }")
        {
            return await ExecuteFunction(async (RequestUser user, Guid? applicationId) =>
            {
                // An explicit application id wins, and only a null falls back to the user's. For
                // example, with applicationId null and user.ApplicationId A, appId is A.
                Guid appId = applicationId ?? user.ApplicationId;

                // The default filter "{ }" gives an empty query model, as does the literal "null".
                var query = JsonConvert.DeserializeObject<SysParamCategoryQueryModel>(filter) ?? new SysParamCategoryQueryModel();
                // These assignments run after deserialization, so they replace any same-named
                // values inside the filter JSON. For example, a filter holding PageSize 5 with no
                // size parameter still ends up with PageSize 20.
                query.Sort = sort;
                query.PageSize = size;
                query.CurrentPage = page;
                // The application id is forced here, so a filter cannot select categories of
                // another application.
                query.ApplicationId = appId;
                var dataResults = await _sysParamCategoryRepository.GetAllAsync(appId, query);
                return dataResults;
            });
        }

        [HttpGet("{id}")]
        [ProducesResponseType(typeof(ResponseObject<SysParamCategory>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> GetByIdAsync(Guid id)
        {
            return await ExecuteFunction(async (RequestUser user, Guid? applicationId) =>
            {
                Guid appId = applicationId ?? user.ApplicationId;
                return await _sysParamCategoryRepository.FindAsync(appId, id);
            });
        }

        [HttpPost]
        [ProducesResponseType(typeof(ResponseObject<SysParamCategory>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> Create([FromBody] SysParamCategoryModel model)
        {
            return await ExecuteFunction(async (RequestUser user, Guid? applicationId) =>
            {
                Guid appId = applicationId ?? user.ApplicationId;
                // Maps the posted model onto a fresh entity.
                var mapper = AutoMapperUtils.GetIgnoreNullMapper<SysParamCategoryModel, SysParamCategory>();
                var newSysParamCategory = mapper.Map<SysParamCategoryModel, SysParamCategory>(model);
                // Set after mapping, so any application id in the request body is replaced by the
                // resolved one.
                newSysParamCategory.ApplicationId = appId;
                var sysParamCategory = await _sysParamCategoryRepository.SaveAsync(appId, newSysParamCategory, user.UserId);
                return sysParamCategory;
            });
        }

        [HttpPut("{id}")]
        [ProducesResponseType(typeof(ResponseObject<SysParamCategory>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> Update(Guid id, [FromBody] SysParamCategoryRequestModel model)
        {
            return await ExecuteFunction(async (RequestUser user, Guid? applicationId) =>
            {
                Guid appId = applicationId ?? user.ApplicationId;
                // The lookup is scoped to appId, so an id that isn't found within that application
                // throws before anything is mapped or saved.
                var currentSysParamCategory = await _sysParamCategoryRepository.FindAsync(appId, id);
                if (currentSysParamCategory == null)
                {
                    throw new ArgumentException("CategoryNotFound");
                }
                var mapper = AutoMapperUtils.GetIgnoreNullMapper<SysParamCategoryRequestModel, SysParamCategory>();
                // Maps onto the loaded entity rather than a new one, so entity values the mapping
                // does not set keep their stored values.
                currentSysParamCategory = mapper.Map<SysParamCategoryRequestModel, SysParamCategory>(model, currentSysParamCategory);
                // Reset after mapping so the route id, not the body, decides which record is
                // saved.
                currentSysParamCategory.Id = id;
                // Every update saves the category with IsDeleted false, whatever the mapped model
                // or the stored entity held.
                currentSysParamCategory.IsDeleted = false;
                var sysParamCategory = await _sysParamCategoryRepository.SaveAsync(appId, currentSysParamCategory, user.UserId);
                return sysParamCategory;
            });
        }

        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(ResponseObject<SysParamCategory>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> Delete(Guid id)
        {
            return await ExecuteFunction(async (RequestUser user, Guid? applicationId) =>
            {
                Guid appId = applicationId ?? user.ApplicationId;
                var sysParamCategory = await _sysParamCategoryRepository.DeleteAsync(appId, id, user.UserId);
                return sysParamCategory;
            });
        }

        /// <summary>
        /// This overload takes its ids from the body on a POST route, which sets it apart from the
        /// single-id DELETE action with the same method name.
        /// </summary>
        [HttpPost("delete/many")]
        [ProducesResponseType(typeof(ResponseObject<bool>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> Delete([FromBody] Guid[] deleteIds)
        {
            return await ExecuteFunction(async (RequestUser user, Guid? applicationId) =>
            {
                Guid appId = applicationId ?? user.ApplicationId;
                // All ids go to the repository in one call, together with the application id and
                // the acting user's id.
                var sysParamCategories = await _sysParamCategoryRepository.DeleteManyAsync(appId, deleteIds, user.UserId);
                return sysParamCategories;
            });
        }
    }
}
#pragma warning restore CA2007
