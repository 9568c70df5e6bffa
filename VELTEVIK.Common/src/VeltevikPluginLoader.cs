/*
 * Finds plugin classes derived from T in .dll files and creates one instance of each with its
 * parameterless constructor. LoadPlugins scans the top level of a directory and walks each
 * concrete type's whole base-class chain; assemblies that fail to load or list their types are
 * skipped. LoadPlugin loads a single file and accepts only types whose immediate base class is T,
 * letting any load error propagate. Both return null when the given path does not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace VELTEVIK.Common
{
    /// <summary>
    /// T is matched only as a base class. A type that merely implements an interface named by T is
    /// not picked up, because only BaseType is compared.
    /// </summary>
    public static class VeltevikPluginLoader<T>
    {
        public static List<T> LoadPlugins(string FilePath)
        {
            string[] libraries = null;
            if (Directory.Exists(FilePath))
            {
                // GetFiles with a pattern looks only in the top-level folder, not in subfolders.
                libraries = Directory.GetFiles(FilePath, "*.dll");

                List<Assembly> AssemblyPlugins = new List<Assembly>(libraries.Length);

                foreach (string assemblyPath in libraries)
                {
                    try
                    {
                        // The assembly is loaded by the identity read from the file, not by path.
                        // Files that are not .NET assemblies make GetAssemblyName throw and are
                        // skipped by the empty catch.
                        Assembly assembly = Assembly.Load(AssemblyName.GetAssemblyName(assemblyPath));
                        AssemblyPlugins.Add(assembly);
                    }
                    catch
                    {
                    }
                }

                List<Type> types = new List<Type>();

                foreach (var plugin in AssemblyPlugins)
                {
                    try
                    {
                        if (plugin != null)
                        {
                            // GetTypes can throw when some types fail to load. The catch below
                            // then drops every type of that assembly.
                            var exportedTypes = plugin.GetTypes(); //Get all the types
                            foreach (var type in exportedTypes)
                            {
                                if (!type.IsInterface && !type.IsAbstract)
                                {
                                    //This is a concrete type, let's 
                                    //check if it's a type of what we're looking for
                                    Type baseType = type.BaseType;
                                    // Example: for C : B : T, B is checked first, then T matches
                                    // and C is added. A type deriving directly from object never
                                    // enters the loop.
                                    while (baseType != typeof(object))
                                    {
                                        if (baseType == typeof(T))
                                        {
                                            types.Add(type);
                                            break;
                                        }

                                        baseType = baseType.BaseType;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                List<T> Plugins = new List<T>(types.Count);
                foreach (var type in types)
                {
                    // CreateInstance sits outside any try, so a plugin without a public
                    // parameterless constructor, or whose constructor throws, aborts the whole
                    // load.
                    T plugin = (T)Activator.CreateInstance(type);
                    Plugins.Add(plugin);
                }
                return Plugins;
            }
            return null;
        }

        /// <summary>
        /// Unlike LoadPlugins, this has no try blocks, so load, reflection and constructor errors
        /// reach the caller. A file with no matching types yields an empty list, not null.
        /// </summary>
        public static List<T> LoadPlugin(string FilePath)
        {
            if (File.Exists(FilePath))
            {
                Assembly DLAssembly = System.Reflection.Assembly.Load(System.Reflection.AssemblyName.GetAssemblyName(FilePath));

                Type ReqType = typeof(T);

                List<Type> types = new List<Type>();

                if (DLAssembly != null)
                {
                    var exportedTypes = DLAssembly.GetTypes();
                    foreach (var type in exportedTypes)
                    {
                        if (!type.IsInterface && !type.IsAbstract)
                        {
                            //This is a concrete type, let's 
                            //check if it's a type of what we're looking for
                            if (type.BaseType == ReqType)
                            {
                                //This is a type of needed
                                types.Add(type);
                            }
                        }
                    }
                }

                List<T> Plugins = new List<T>(types.Count);

                foreach (var type in types)
                {
                    T plugin = (T)Activator.CreateInstance(type);
                    Plugins.Add(plugin);
                }
                return Plugins;
            }

            return null;
        }
    }
}
