/*
 * Marks a config class with the asset path that ConfigLocator turns into its Addressables key. The
 * attribute is inherited, so a subclass without its own Config uses its base class's path. Every
 * option after the path defaults to true, true, false and false in that order, and ConfigLocator
 * reads only Path.
 */
using System;

namespace Code.Infrastructure.Generators
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConfigAttribute : Attribute
    {
        public string Path { get; }
        public bool SearchInChildFolders { get; }
        public bool CreateIfNotFounded { get; }
        public bool UseResources { get; }
        public bool AutoSetLabel { get; }

        public ConfigAttribute(string path, bool searchInChildFolders = true, bool createIfNotFounded = true,
            bool useResources = false, bool autoSetLabel = false)
        {
            Path = path;
            SearchInChildFolders = searchInChildFolders;
            CreateIfNotFounded = createIfNotFounded;
            UseResources = useResources;
            AutoSetLabel = autoSetLabel;
        }
    }
}
