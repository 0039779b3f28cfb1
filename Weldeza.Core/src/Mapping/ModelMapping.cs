/*
 * Holds one AutoMapper mapper, built once in the static constructor, and exposes it through
 * extension methods that either project an object into a new type or copy values onto an existing
 * object. The configuration maps networking users to create and update user DTOs, pairing
 * constructor parameters whose names differ from the source properties.
 */
using AutoMapper;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Mapping;
using Weldeza.Shared.Models.Networking;

namespace Weldeza.Core.Mapping
{
    internal static class ModelMapping
    {
        private static readonly IMapper mapper;

        static ModelMapping()
        {
            var config = new MapperConfiguration(onConfigure);
            mapper = config.CreateMapper();
        }

        private static void onConfigure(IMapperConfigurationExpression configure)
        {
            configure.CreateMap<INetworkingUser, CreateUserDto>()
                .MapConstructorParameter(nameof(INetworkingUser.Id), nameof(CreateUserDto.ServerId))
                .MapConstructorParameter(nameof(INetworkingUser.Fullname), nameof(CreateUserDto.FullName));

            configure.CreateMap<INetworkingUser, UpdateUserDto>()
                .MapConstructorParameter(nameof(INetworkingUser.DefaultWorkspaceId), nameof(UpdateUserDto.DefaultWorkspaceServerId))
                .MapConstructorParameter(nameof(INetworkingUser.Fullname), nameof(UpdateUserDto.FullName));
        }

        public static TResult ProjectTo<TResult>(this object source)
            => mapper.Map<TResult>(source);

        /// <summary>
        /// Writes the source's values into updatingObject and returns the mapped destination.
        /// </summary>
        public static TResult UpdateFrom<TSource, TResult>(this TResult updatingObject, TSource source)
            => mapper.Map(source, updatingObject);
    }
}
