/*
 * Provides Newtonsoft.Json hooks for the index. One resolver keeps only properties that can be
 * set. A second resolver suppresses named properties outright, and for index directories makes
 * three child properties depend on that directory's serialization flag. A binder writes only short
 * type names with no assembly and maps names back by substring match onto a fixed set of index
 * types, so writing and reading must both use it.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;

namespace Indexing.Entities;

// This resolver is used to customize the JSON serialization of the index.  Namely
// it's used to not serialize certain properties in a given class and serialize or skip others
// in other classes (like the Directories and Files in IndexDirectory).

public class WritablePropertiesOnlyResolver : DefaultContractResolver
{
    /// <summary>
    /// Filters out every property without a setter, so get-only computed properties are neither
    /// written nor matched on read.
    /// </summary>
    protected override IList<JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
    {
        return base.CreateProperties(type, memberSerialization)
                    .Where(p => p.Writable)
                    .ToList();
    }
}

public class IndexJsonContractResolver : DefaultContractResolver
{
    /// <summary>
    /// Properties that are never serialized.
    /// </summary>
    readonly HashSet<string> _propertiesToExclude = new HashSet<string>
    {
        "Current",
        "LabelName",
        "Parent",
        "SelectionMode",
        "SelectionState",
        "ChildSelected",
        "AllChildrenSelected",
        "Security",
        "IsBeingSerialized",
        "IsBeingDeserialized",
        "FileOrCollection",
        "JsonFolderPath",
        "FullPath",
        "RelativePath",
        "FilteredOut",
        "Hidden",
        "FilesHaveChanged",
        "ContentLoaded"
    };

    /// <summary>
    /// Properties of an IndexDirectory that are serialized only while that
    /// directory is being serialized.
    /// </summary>
    readonly HashSet<string> _conditionalPropertiesToExclude = new HashSet<string>
    {
        "DirectoryInformation",
        "Directories",
        "Files",
    };

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        JsonProperty property = base.CreateProperty(member, memberSerialization);
        // Matching is by serialized property name alone, so a property with one of these names is
        // excluded in every class, not just index types.
        if (_propertiesToExclude.Contains(property.PropertyName))
        {
            property.ShouldSerialize = instance => false;
        }
        else if (_conditionalPropertiesToExclude.Contains(property.PropertyName))
        {
            // On non-directory instances the property is written as usual. On an IndexDirectory it
            // is written only when IsBeingSerialized is true, so a directory with the flag false
            // comes out without its Directories, Files and DirectoryInformation.
            property.ShouldSerialize = instance =>
            {
                if (instance is not IndexDirectory indexDirectory)
                {
                    return true;
                }
                return indexDirectory.IsBeingSerialized;
            };
        }
        return property;
    }
}


public class SimplifiedTypeBinder : ISerializationBinder
{

    public Type BindToType(string assemblyName, string typeName)
    {
        // Order matters: DiskIndexDirectory must be tested before IndexDirectory, because any name
        // containing the former also contains the latter.
        if (typeName.Contains("DirectoryInformation"))
        {
            return typeof(DirectoryInformation);
        }
        else if (typeName.Contains("FileInformation"))
        {
            return typeof(FileInformation);
        }
        else if (typeName.Contains("DiskIndexDirectory"))
        {
            return typeof(DiskIndexDirectory);
        }
        else if (typeName.Contains("IndexDirectory"))
        {
            return typeof(IndexDirectory);
        }
        else if (typeName.Contains("IndexFile"))
        {
            return typeof(IndexFile);
        }
        // Names matching none of the checks return null.
        return null;
    }

    public void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
        // With no assembly name and the short type name, a file is tagged simply as IndexFile,
        // which BindToType maps back.
        assemblyName = null;
        typeName = serializedType.Name;
    }
}
