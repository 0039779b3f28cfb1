// Stands in for the weaver of the ReactiveUI.Fody package: an in-solution Fody weaver (FodyWeavers.xml: <ReactiveUIStub />).
// [Reactive] auto-property setters become this.RaiseAndSetIfChanged(ref backingField, value, "Name");
// [ObservableAsProperty] getters return the Value of the ObservableAsPropertyHelper<T> kept in an added
// field "$Name" (set by ToPropertyEx), or the property's default while that field is still null.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

/// <summary>
/// Only [Reactive] and [ObservableAsProperty] are woven; the package's weaver also handles
/// [ReactiveDependency].
/// </summary>
public class ModuleWeaver : BaseModuleWeaver
{
    private const string reactiveAttribute = "ReactiveUI.Fody.Helpers.ReactiveAttribute";
    private const string observableAsPropertyAttribute = "ReactiveUI.Fody.Helpers.ObservableAsPropertyAttribute";

    public override bool ShouldCleanReference => false;

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override void Execute()
    {
        var marked = ModuleDefinition.GetTypes()
            .Where(type => type.IsClass && !type.IsInterface)
            .SelectMany(type => type.Properties.Select(property => (type, property)))
            .Where(pair => hasAttribute(pair.property, reactiveAttribute) || hasAttribute(pair.property, observableAsPropertyAttribute))
            .ToList();
        if (marked.Count == 0)
            return;

        var extensions = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions");
        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(extensions.Methods.Single(
            method => method.Name == "RaiseAndSetIfChanged" && method.Parameters.Count == 4));
        var reactiveObjectInterface = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObject"));
        var helperValueGetter = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.ObservableAsPropertyHelper`1")
            .Properties.Single(property => property.Name == "Value").GetMethod);

        foreach (var (type, property) in marked)
        {
            var backingField = type.Fields.SingleOrDefault(field => field.Name == $"<{property.Name}>k__BackingField");
            if (backingField == null)
            {
                WriteError($"{type.FullName}.{property.Name} is not an auto-property, so it cannot be woven.");
                continue;
            }

            if (!isReactiveObject(type))
            {
                WriteError($"{type.FullName} does not implement IReactiveObject, so {property.Name} cannot be woven.");
                continue;
            }

            if (hasAttribute(property, reactiveAttribute))
                weaveReactive(type, property, backingField, raiseAndSetIfChanged, reactiveObjectInterface);
            if (hasAttribute(property, observableAsPropertyAttribute))
                weaveObservableAsProperty(type, property, backingField, helperValueGetter);
        }
    }

    private void weaveReactive(TypeDefinition type, PropertyDefinition property, FieldDefinition backingField,
        MethodReference raiseAndSetIfChanged, TypeReference reactiveObjectInterface)
    {
        if (property.SetMethod == null)
        {
            WriteWarning($"{type.FullName}.{property.Name} has no setter; [Reactive] has nothing to weave.");
            return;
        }

        var raise = new GenericInstanceMethod(raiseAndSetIfChanged);
        raise.GenericArguments.Add(reactiveObjectInterface);
        raise.GenericArguments.Add(backingField.FieldType);

        var body = property.SetMethod.Body;
        body.Instructions.Clear();
        body.Variables.Clear();
        body.ExceptionHandlers.Clear();
        var il = body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldflda, selfReference(type, backingField));
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldstr, property.Name);
        il.Emit(OpCodes.Call, raise);
        il.Emit(OpCodes.Pop);
        il.Emit(OpCodes.Ret);
    }

    private void weaveObservableAsProperty(TypeDefinition type, PropertyDefinition property, FieldDefinition backingField,
        MethodReference helperValueGetter)
    {
        var helperType = new GenericInstanceType(helperValueGetter.DeclaringType);
        helperType.GenericArguments.Add(property.PropertyType);
        var helperField = new FieldDefinition("$" + property.Name, FieldAttributes.Private, helperType);
        type.Fields.Add(helperField);

        var getValue = new MethodReference(helperValueGetter.Name, helperValueGetter.ReturnType, helperType) { HasThis = true };

        var body = property.GetMethod.Body;
        body.Instructions.Clear();
        body.Variables.Clear();
        body.ExceptionHandlers.Clear();
        var il = body.GetILProcessor();
        var notFed = il.Create(OpCodes.Pop);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, selfReference(type, helperField));
        il.Emit(OpCodes.Dup);
        il.Emit(OpCodes.Brfalse, notFed);
        il.Emit(OpCodes.Callvirt, getValue);
        il.Emit(OpCodes.Ret);
        il.Append(notFed);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, selfReference(type, backingField));
        il.Emit(OpCodes.Ret);
    }

    /// <summary>A field as seen from inside its own type (through the type's generic instance when it is generic).</summary>
    private static FieldReference selfReference(TypeDefinition type, FieldDefinition field)
    {
        if (!type.HasGenericParameters)
            return field;
        var self = new GenericInstanceType(type);
        foreach (var parameter in type.GenericParameters)
            self.GenericArguments.Add(parameter);
        return new FieldReference(field.Name, field.FieldType, self);
    }

    private static bool hasAttribute(PropertyDefinition property, string attributeName)
        => property.CustomAttributes.Any(attribute => attribute.AttributeType.FullName == attributeName);

    private static bool isReactiveObject(TypeDefinition type)
    {
        for (var current = type; current != null; current = current.BaseType?.Resolve())
        {
            if (current.Interfaces.Any(implementation => implementation.InterfaceType.FullName == "ReactiveUI.IReactiveObject"))
                return true;
        }
        return false;
    }
}
