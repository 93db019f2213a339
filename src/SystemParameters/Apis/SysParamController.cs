using GALREVAN.Dictionary.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.SystemParameters.Apis
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/sys-params")]
    [ApiController]
    public class SysParamController : ApiControllerBase
    {
        #region Constructors

        private readonly ISysParamService _sysParamService;
        private readonly ISysParamCategoryRepository _sysParamCategoryRepository;
        public SysParamController(
            ISysParamService sysParamService,
            ISysParamCategoryRepository sysParamCategoryRepository,
            ILogger<SysParamController> logger)
            : base(logger)
        {
            _sysParamService = sysParamService;
            _sysParamCategoryRepository = sysParamCategoryRepository;
        }

        #endregion

        #region Crud methods
        /// <summary>
        /// Lấy danh sách sys param
        /// </summary>
        /// <param name="page">Trang thứ mấy</param>
        /// <param name="size">Kích thước trang</param>
        /// <param name="sort">Sắp xếp kiểu</param>
        /// <param name="filter">Tìm kiếm theo nội dung</param>
        /// <returns>Thông tin phân trang gồm tổng số bản ghi, tổng số trang,
        /// trang hiện tại, số bản ghi trên trang và thông tin các bản ghi thuộc trang hiện tại</returns>
        [HttpGet]
        [ProducesResponseType(typeof(ResponsePagination<SysParamModel>), 200)]
        public async Task<IActionResult> GetAll(
            [FromQuery] int page = 1,
            [FromQuery] int size = 20,
            [FromQuery] string sort = "",
            [FromQuery] string filter = "{}")
            => await ExecuteFunction(async (user, applicationId) =>
            {
                // The application given with the request takes precedence; the caller's own
                // application is used only when none is given. Every action below resolves it the
                // same way.
                var application = applicationId ?? user.ApplicationId;
                // The paging, sort and application fields are set after deserialization, so any
                // values for them inside the filter JSON are overwritten.
                var queryModel = JsonConvert.DeserializeObject<SysParamQueryModel>(filter) ?? new SysParamQueryModel();
                queryModel.Sort = sort;
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;
                queryModel.ApplicationId = applicationId ?? user.ApplicationId;
                var pagination = await _sysParamService.GetAllAsync(application, queryModel);
                return pagination;
            });

        /// <summary>
        /// Lấy danh sách sys param theo category key
        /// </summary>
        /// <param name="page">Trang thứ mấy</param>
        /// <param name="size">Kích thước trang</param>
        /// <param name="sort">Sắp xếp kiểu</param>
        /// <param name="filter">Tìm kiếm theo ID hoặc Name...</param>
        /// <returns>Thông tin phân trang gồm tổng số bản ghi, tổng số trang,
        /// trang hiện tại, số bản ghi trên trang và thông tin các bản ghi thuộc trang hiện tại</returns>
        [AllowAnonymous]
        [HttpGet("/v{api-version:apiVersion}/ui-settings-params")]
        [ProducesResponseType(typeof(ResponsePagination<SysParamModel>), 200)]
        public async Task<IActionResult> GetByCategoryAsync(
            [FromQuery] Guid? applicationId,
            [FromQuery] int page = 1,
            [FromQuery] int size = 9999,
            [FromQuery] string sort = "",
            [FromQuery] string filter = "{}")
        {
            if (!applicationId.HasValue)
            {
                // The anonymous route has no signed-in user to take an application from, so the
                // caller must name one; the check runs before ExecuteFunction is entered.
                throw new ArgumentNullException(nameof(applicationId));
            }
            // This overload of ExecuteFunction hands over only an application id, with no user,
            // which is what lets the [AllowAnonymous] route run without signing in.
            return await ExecuteFunction(async (Guid? appId) =>
            {
                // The filter text is a JSON object; the default "{}" and the literal "null" both
                // yield an empty query model.
                var queryModel = JsonConvert.DeserializeObject<SysParamQueryModel>(filter) ?? new SysParamQueryModel();
                queryModel.Sort = sort;
                // The default size of 9999 is meant to return every interface setting in one page.
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;
                // The category is fixed here, so this anonymous route can only ever list the
                // "ui-settings" category, whatever the filter says.
                queryModel.CategoryKey = "ui-settings";
                queryModel.ApplicationId = appId;
                var pagination = await _sysParamService.GetAllAsync(appId.Value, queryModel);
                return pagination;
            });
        }

        /// <summary>
        /// Lấy danh sách sys param theo category key
        /// </summary>
        /// <param name="page">Trang thứ mấy</param>
        /// <param name="size">Kích thước trang</param>
        /// <param name="sort">Sắp xếp kiểu</param>
        /// <param name="filter">Tìm kiếm theo ID hoặc Name...</param>
        /// <returns>Thông tin phân trang gồm tổng số bản ghi, tổng số trang,
        /// trang hiện tại, số bản ghi trên trang và thông tin các bản ghi thuộc trang hiện tại</returns>
        [HttpGet("{category}/params")]
        [ProducesResponseType(typeof(ResponsePagination<SysParamModel>), 200)]
        public async Task<IActionResult> GetByCategoryAsync(
            string category,
            [FromQuery] int page = 1,
            [FromQuery] int size = 20,
            [FromQuery] string sort = "",
            [FromQuery] Guid? parentAppId = default,
            [FromQuery] string filter = "{}")
            => await ExecuteFunction(async (user, applicationId) =>
            {
                var application = applicationId ?? user.ApplicationId;
                var queryModel = JsonConvert.DeserializeObject<SysParamQueryModel>(filter) ?? new SysParamQueryModel();
                queryModel.Sort = sort;
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;
                queryModel.CategoryKey = category;
                // A null parentAppId is passed on unchanged, and the service decides what null
                // means.
                queryModel.ParentApplicationId = parentAppId;
                queryModel.ApplicationId = applicationId ?? user.ApplicationId;
                var pagination = await _sysParamService.GetAllAsync(application, queryModel);
                return pagination;
            });

        /// <summary>
        /// Lấy thông tin sys param
        /// </summary>
        /// <param name="id">Id sys param</param>
        /// <returns>Thông tin bản ghi</returns>
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(ResponseObject<SysParamModel>), 200)]
        public async Task<IActionResult> GetByIdAsync(Guid id)
            => await ExecuteFunction(async (user, applicationId) =>
            {
                var application = applicationId ?? user.ApplicationId;
                var sysParam = await _sysParamService.FindAsync(application, id);
                return sysParam.AutoMap<SysParam, SysParamModel>();
            });

        /// <summary>
        /// Lấy thông tin sys param theo param key
        /// </summary>
        /// <param name="paramKey">Param key</param>
        /// <returns>Thông tin bản ghi</returns>
        [HttpGet("by-key/{paramKey}")]
        [ProducesResponseType(typeof(ResponseObject<SysParamModel>), 200)]
        public async Task<IActionResult> GetByKeyAsync(string paramKey)
            => await ExecuteFunction(async (user, applicationId) =>
            {
                var application = applicationId ?? user.ApplicationId;
                var sysParam = await _sysParamService.FindByKeyAsync(application, paramKey);
                return sysParam.AutoMap<SysParam, SysParamModel>();
            });

        /// <summary>
        /// Lấy thông tin sys param theo param value
        /// </summary>
        /// <param name="paramValue">Param value</param>
        /// <returns>Thông tin bản ghi</returns>
        [HttpGet("by-value/{paramValue}")]
        [ProducesResponseType(typeof(ResponseObject<SysParamModel>), 200)]
        public async Task<IActionResult> GetByValueAsync(string paramValue)
            => await ExecuteFunction(async (user, applicationId) =>
            {
                var application = applicationId ?? user.ApplicationId;
                var sysParam = await _sysParamService.FindByValueAsync(application, paramValue);
                return sysParam.AutoMap<SysParam, SysParamModel>();
            });

        /// <summary>
        /// Thêm mới sys param
        /// </summary>
        /// <param name="model">Thông tin bản ghi</param>
        /// <returns>Thông tin bản ghi</returns>
        [HttpPost]
        [ProducesResponseType(typeof(ResponseObject<SysParamModel>), 200)]
        public async Task<IActionResult> Create([FromBody] SysParamRequestModel model)
            => await ExecuteFunction(async (user, applicationId) =>
            {
                var appId = applicationId ?? user.ApplicationId;
                // A blank or whitespace category key leaves CategoryId as the client sent it; only
                // a non-blank key is resolved to an id.
                if (!string.IsNullOrWhiteSpace(model.CategoryKey))
                {
                    var category = await _sysParamCategoryRepository.FindAsync(appId, model.CategoryKey);
                    // The category is created on demand, with both key and value set to the given
                    // key, so the first parameter posted under a new key also creates its
                    // category.
                    if (category is null)
                    {
                        category = new SysParamCategory { Key = model.CategoryKey, Value = model.CategoryKey };
                        // The new category must be saved before its Id is read on the next step,
                        // so that the id assigned on save is copied into the model.
                        await _sysParamCategoryRepository.SaveAsync(appId, category, user.UserId);
                    }
                    model.CategoryId = category.Id;
                }

                // This mapper skips null source members, so fields the client
                // leaves out are not written onto the entity.
                var mapper = AutoMapperUtils.GetIgnoreNullMapper<SysParamRequestModel, SysParam>();
                var sysParam = mapper.Map<SysParamRequestModel, SysParam>(model);
                var ret = await _sysParamService.SaveAsync(appId, sysParam, user.UserId);
                return ret;
            });

        /// <summary>
        /// Sửa thông tin sys param
        /// </summary>
        /// <param name="id">Id sys param</param>
        /// <param name="model">Thông tin bản ghi</param>
        /// <returns>Thông tin bản ghi</returns>
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(ResponseObject<SysParamModel>), 200)]
        public async Task<IActionResult> Update(Guid id, [FromBody] SysParamRequestModel model)
            => await ExecuteFunction(async (user, applicationId) =>
            {
                var appId = applicationId ?? user.ApplicationId;
                // This lookup only confirms the record exists in the resolved application; its
                // loaded values are discarded on the next mapping.
                var sysParam = await _sysParamService.FindAsync(appId, id);
                if (sysParam == null)
                {
                    throw new ArgumentException("SysParamNotFound");
                }
                // The entity is rebuilt wholly from the request, so any field the client omits is
                // saved with the model's value for it, not the stored one.
                sysParam = model.AutoMap<SysParamRequestModel, SysParam>();
                // The id from the route overrides any id in the body, so the body cannot retarget
                // another record.
                sysParam.Id = id;
                sysParam.ApplicationId = applicationId ?? user.ApplicationId;
                // Saving through this action always marks the record as not deleted.
                sysParam.IsDeleted = false;
                var ret = await _sysParamService.SaveAsync(appId, sysParam, user.UserId);
                return ret;
            });

        /// <summary>
        /// Xóa sys param
        /// </summary>
        /// <param name="id">Id sys param</param>
        /// <returns>Thông tin bản ghi</returns>
        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(ResponseDelete), 200)]
        public async Task<IActionResult> Delete(Guid id)
            => await ExecuteFunction(async (user, applicationId) =>
            {
                var application = applicationId ?? user.ApplicationId;
                var ret = await _sysParamService.DeleteAsync(application, id, user.UserId);
                // The delete response is built from the id and key of the record the service
                // returns.
                return ResponseUtils.CreateReponseDelete(ret.Id, ret.Key);
            });

        /// <summary>
        /// Xóa sys param
        /// </summary>
        /// <param name="deleteIds">Danh sách id sys param</param>
        /// <returns>Thông tin bản ghi</returns>
        [HttpPost("delete/many")]
        [ProducesResponseType(typeof(ResponseDeleteMulti), 200)]
        public async Task<IActionResult> Delete([FromBody] Guid[] deleteIds)
            => await ExecuteFunction(async (user, applicationId) =>
            {
                var application = applicationId ?? user.ApplicationId;
                var ret = await _sysParamService.DeleteManyAsync(application, deleteIds, user.UserId);
                // The response lists the ids of the records the service returns, which may differ
                // from the ids that were requested.
                return ResponseUtils.CreateReponseDeleteMulti(ret.Select(x => x.Id));
            });

        #endregion
    }

    /// <summary>
    /// The length limits below are data annotations; with [ApiController], model validation turns a
    /// breach into a 400 before the action runs.
    /// </summary>
    public class SysParamCategoryRequestModel
    {
        [System.ComponentModel.DataAnnotations.MaxLength(50)]
        public string Key { get; set; }

        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string Value { get; set; }

        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Note { get; set; }

        public int SortOrder { get; set; }

        /// <summary>
        /// A category built from this model is active unless the client sends false.
        /// </summary>
        public bool IsActive { get; set; } = true;
    }

    /// <summary>
    /// Adds no members; it reuses every field of SysParamModel as the request body for create and
    /// update.
    /// </summary>
    public class SysParamRequestModel : SysParamModel
    {
    }
}
