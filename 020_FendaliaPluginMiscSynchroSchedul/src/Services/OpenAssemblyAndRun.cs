/*
 * Loads a DLL from a file path, finds a public method that takes one string, gets an instance of
 * its class and calls it with the given string. Every failure is written to the console and
 * returned as a message instead of being thrown, so the caller receives either the method's result
 * or text. The instance comes from the platform's Autofac container when the class is registered
 * there. Otherwise it comes from the first public constructor, with arguments resolved from the
 * container.
 */
using Autofac;
using Nop.Core.Infrastructure;
using System.Reflection;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask.Services;
public sealed class OpenAssemblyAndRun
{
    public object Execute(string assemblyPath, string assemblyName, string clss, string function, string endpointMethod)
    {

        try
        {

            if (!File.Exists(assemblyPath))
            {
                Console.WriteLine("DLL file not found: " + assemblyPath);
                return "DLL file not found: " + assemblyPath;
            }


            var filePath = assemblyPath;
            Assembly assembly = Assembly.LoadFrom(filePath);


            Type type = assembly.GetType(clss);
            if (type == null)
            {
                Console.WriteLine("Type " + clss + " not found in assembly.");
                return "Type " + clss + " not found in assembly.";
            }


            // Only a public method with exactly one string parameter matches. For example,
            // Execute(string) is found but Execute(string, int) is not.
            MethodInfo method = type.GetMethod(function, [typeof(string)]);
            if (method == null)
            {
                Console.WriteLine($"Method {function} not found in type {clss}.");
                return $"Method {function} not found in type {clss}."; ;
            }

            
            object instance = null;
            // The child scope is declared with using var, so it stays alive until the end of the
            // try block. Any instance resolved from it is therefore still usable when the method
            // is invoked below.
            using var scope = EngineContext.Current.Resolve<ILifetimeScope>().BeginLifetimeScope();
            {
                if (scope.IsRegistered(type))
                {
                    instance = scope.Resolve(type);
                }
            }

            if (instance == null)
            {
                
                try
                {
                    var ctor = type.GetConstructors().FirstOrDefault();
                    if (ctor != null)
                    {
                        // Each constructor parameter the container cannot supply gets null instead
                        // of causing a failure, so the class receives null for that dependency.
                        var ctorParams = ctor.GetParameters().Select(p => TryResolve(p.ParameterType)).ToArray();
                        instance = ctor.Invoke(ctorParams);
                    }
                    else
                    {
                        instance = Activator.CreateInstance(type);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to create an instance of " + clss + ": " + ex.Message);
                    return "Failed to create an instance of " + clss + ": " + ex.Message;
                }
            }

            // Invoke the method
            object[] parameters = [endpointMethod];
            // An instance is built even for a static method, so a class that cannot be created
            // returns a failure message before a static method would run. Exceptions thrown by the
            // invoked method reach the outer catch wrapped by reflection and come back as
            // "Execution error: ..." text.
            object result = method.IsStatic ? method.Invoke(null, parameters) : method.Invoke(instance, parameters);


            return result;
        }
        catch (FileNotFoundException ex)
        {
            Console.WriteLine("DLL file not found: " + ex.FileName);
            return "DLL file not found: " + ex.FileName;
        }
        catch (TypeLoadException ex)
        {
            Console.WriteLine("Failed to load type: " + ex.Message);
            return "Failed to load type: " + ex.Message;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Execution error: " + ex.Message);
            return "Execution error: " + ex.Message;
        }
    }

    /// <summary>
    /// Resolves from the root container rather than the child scope above; any failure yields null.
    /// </summary>
    private object TryResolve(Type serviceType)
    {
        try
        {
            return EngineContext.Current.Resolve(serviceType);
        }
        catch
        {
            return null;
        }
    }
}
