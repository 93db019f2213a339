using AutoMapper;

namespace GALREVAN.Framework.Common
{
    public static class AutoMapperUtils
    {
        /// <summary>
        /// A mapper that skips null source members, so Map(source, destination) keeps the
        /// destination's values where the source has none.
        /// </summary>
        public static IMapper GetIgnoreNullMapper<TSource, TDestination>()
        {
            return new MapperConfiguration(cfg => cfg.CreateMap<TSource, TDestination>()
                .ForAllMembers(opt => opt.Condition((source, destination, member) => member != null)))
                .CreateMapper();
        }

        public static TDestination AutoMap<TSource, TDestination>(this TSource source)
        {
            return new MapperConfiguration(cfg => cfg.CreateMap<TSource, TDestination>())
                .CreateMapper().Map<TSource, TDestination>(source);
        }
    }
}
