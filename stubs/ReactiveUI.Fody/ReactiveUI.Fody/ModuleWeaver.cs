// Stand-in for the ReactiveUI.Fody weaver: rewrites the setter of each [Reactive] auto-property of an IReactiveObject
// (such as a ReactiveObject) into IReactiveObjectExtensions.RaiseAndSetIfChanged(this, ref backingField, value, "Name").
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ReactiveUI.Fody
{
    /// <summary>
    /// Weaver of [Reactive] properties
    /// </summary>
    public class ModuleWeaver : BaseModuleWeaver
    {
        private const string ReactiveAttributeName = "ReactiveUI.Fody.Helpers.ReactiveAttribute";
        private const string ReactiveObjectInterfaceName = "ReactiveUI.IReactiveObject";

        /// <inheritdoc />
        public override void Execute()
        {
            MethodReference raiseAndSetIfChanged = null;

            // Only properties marked [Reactive] are rewritten in this stub, unlike the
            // ReactiveUI.Fody weaver, which also turns [ObservableAsProperty] properties into ones
            // backed by an ObservableAsPropertyHelper.
            foreach (var type in ModuleDefinition.GetTypes())
            {
                foreach (var property in type.Properties.Where(IsReactive))
                {
                    if (!IsReactiveObject(type))
                    {
                        WriteInfo($"{type.FullName}.{property.Name}: [Reactive] skipped, {type.FullName} is not an IReactiveObject");
                        continue;
                    }

                    var backingField = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                    if (backingField == null || property.SetMethod == null)
                    {
                        WriteError($"{type.FullName}.{property.Name}: [Reactive] needs an auto-property with a setter");
                        continue;
                    }

                    raiseAndSetIfChanged ??= ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
                        .Methods.Single(m => m.Name == "RaiseAndSetIfChanged" && m.Parameters.Count == 4));

                    WeaveSetter(type, property, backingField, raiseAndSetIfChanged);
                    WriteDebug($"{type.FullName}.{property.Name}: setter raises change notifications");
                }
            }
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetAssembliesForScanning()
        {
            yield return "ReactiveUI";
        }

        /// <inheritdoc />
        public override bool ShouldCleanReference => false;

        private static bool IsReactive(PropertyDefinition property) =>
            property.CustomAttributes.Any(a => a.AttributeType.FullName == ReactiveAttributeName);

        private static bool IsReactiveObject(TypeDefinition type)
        {
            for (var current = type; current != null; current = current.BaseType?.Resolve())
            {
                if (current.Interfaces.Any(i => i.InterfaceType.FullName == ReactiveObjectInterfaceName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// set { this.RaiseAndSetIfChanged(ref backingField, value, "Name"); }
        /// </summary>
        private void WeaveSetter(TypeDefinition type, PropertyDefinition property, FieldDefinition backingField,
            MethodReference raiseAndSetIfChanged)
        {
            TypeReference self = type;
            FieldReference field = backingField;
            if (type.HasGenericParameters)
            {
                var instance = new GenericInstanceType(type);
                type.GenericParameters.ToList().ForEach(p => instance.GenericArguments.Add(p));
                self = instance;
                field = new FieldReference(backingField.Name, backingField.FieldType, instance);
            }

            var call = new GenericInstanceMethod(raiseAndSetIfChanged);
            call.GenericArguments.Add(self);
            call.GenericArguments.Add(property.PropertyType);

            var body = property.SetMethod.Body;
            body.Instructions.Clear();
            body.ExceptionHandlers.Clear();
            body.Variables.Clear();

            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
        }
    }
}
