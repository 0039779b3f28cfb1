// Stands in for ReactiveUI.Fody.Helpers.ReactiveAttribute (ReactiveUI.Fody package).
//
// A consuming project enables the weaving with these csproj lines (paths relative to a folder at the repo root):
//   <ItemGroup>
//     <PackageReference Include="Fody" Version="6.9.3" PrivateAssets="all" />
//     <ProjectReference Include="../stubs/ReactiveUI.Fody/ReactiveUI.Fody.csproj" />
//     <ProjectReference Include="../stubs/ReactiveUI.Fody.Weaver/ReactiveUI.Fody.Weaver.csproj" ReferenceOutputAssembly="false" />
//     <WeaverFiles Include="$(MSBuildThisFileDirectory)../stubs/ReactiveUI.Fody.Weaver/bin/$(Configuration)/netstandard2.0/ReactiveUIStub.Fody.dll" />
//   </ItemGroup>
// and a FodyWeavers.xml beside the csproj:
//   <Weavers GenerateXsd="false"><ReactiveUIStub /></Weavers>
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// The weaver turns the setter of an auto-property marked with this into
    /// <c>this.RaiseAndSetIfChanged(ref backingField, value, nameof(Property))</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
