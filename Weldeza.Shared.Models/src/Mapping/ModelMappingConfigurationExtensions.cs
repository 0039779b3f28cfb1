/*
 * AutoMapper configuration helpers for types built through constructors and for immutable lists. A
 * constructor parameter can be mapped from a named source member or computed by a delegate. List
 * maps either pass an ImmutableList through unchanged or rebuild a List as an ImmutableList item
 * by item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using AutoMapper;
using AutoMapper.Configuration;

namespace Weldeza.Shared.Models.Mapping
{
    public static class ModelMappingConfigurationExtensions
    {
        /// <summary>
        /// Binds a destination constructor parameter to a source member given by name. Both names
        /// are plain strings, so renaming the property or the parameter does not update them.
        /// </summary>
        public static IMappingExpression<TS, TD> MapConstructorParameter<TS, TD>(
            this IMappingExpression<TS, TD> mapping,
            string sourceProperty,
            string destinationParameter)
            => mapping.ForCtorParam(
                destinationParameter,
                cfg => cfg.MapFrom(sourceProperty));

        /// <typeparam name="TS">Source type</typeparam>
        /// <typeparam name="TD">Destination type</typeparam>
        /// <typeparam name="TMember">The type of the calculated constructor parameter</typeparam>
        public static IMappingExpression<TS, TD> CalculateConstructorParameter<TS, TD, TMember>(
            this IMappingExpression<TS, TD> mapping,
            string destinationParameter,
            Func<TS, TMember> selector)
            => mapping.ForCtorParam(
                destinationParameter,
                cfg => cfg.MapFrom((source, context) => selector(source)));

        /// <summary>
        /// Returns the source list itself instead of copying it. Sharing is enough because an
        /// ImmutableList cannot be changed afterwards.
        /// </summary>
        public static void SelfMapImmutableList<TListItem>(this IMapperConfigurationExpression configure)
            => configure.CreateMap<ImmutableList<TListItem>, ImmutableList<TListItem>>()
                .ConvertUsing((s, d) => s);

        /// <summary>
        /// The selector is called for each item when the conversion runs, so the IMapper can be
        /// created after this map is registered. Each element is mapped to TDestination separately.
        /// </summary>
        public static void CreateMapFromListToImmutable<TSource, TDestination>(
            this IMapperConfigurationExpression configure,
            Func<IMapper> mapperSelector)
            => configure
                .CreateMap<List<TSource>, ImmutableList<TDestination>>()
                .ConvertUsing((sourceList, _) => sourceList
                    .Select(sourceItem => mapperSelector().Map<TDestination>(sourceItem)).ToImmutableList());
    }
}
