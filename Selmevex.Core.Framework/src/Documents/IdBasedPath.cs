/*
 * Keeps an ordered list of ids with a cached hash code that AddId refreshes from the depth and the
 * last id. Equality compares depth, then the cached hash, then each id in order. ToString and
 * FromString form a space-separated text round trip, with ParseIdText supplied by subclasses to
 * turn each token into an id.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>Defines a collection of componentIds that represent the chain of components
    /// leading up to a seed component. </summary>
    [Serializable]
    public abstract class IdBasedPath<T>
    {
        private readonly List<T> breadCrumb = new List<T>();

        private const int UninitializedHashCodeValue = 0;
        private int hashcode;

        protected abstract T ParseIdText(string token);

        public void AddId(T id)
        {
            breadCrumb.Add(id);

            GenerateHashCode();
        }

        public void AddPath(IdBasedPath<T> path)
        {
            AddPath(path.breadCrumb);
        }

        public void AddPath(IList<T> path)
        {
            for (int i = 0; i < path.Count; i++)
                AddId(path[i]);

            GenerateHashCode();
        }

        public IList<T> Path
        {
            // Returns the live list; changes made through it skip GenerateHashCode, leaving the
            // cached hash stale.
            get { return breadCrumb; }
        }

        /// <summary>Reset hashcode and path.</summary>
        public void Clear()
        {
            hashcode = UninitializedHashCodeValue;
            breadCrumb.Clear();
        }


        public int Depth
        {
            get { return breadCrumb.Count; }
        }

        public override bool Equals(object breadCrumbPath)
        {
            var path = breadCrumbPath as IdBasedPath<T>;
            if(path == null) 
                return false;

            int depth = breadCrumb.Count;

            if(path.breadCrumb.Count != depth) 
                return false;

            // A quick reject that relies on the cached hash being current.
            if(path.GetHashCode() != GetHashCode()) 
                return false;

            for(int i = 0; i < depth; i++)
                if(!breadCrumb[i].Equals(path.breadCrumb[i])) 
                    return false;

            return(true);
        }

        public override int GetHashCode()
        {
            return hashcode;
        }

        private void GenerateHashCode()
        {
            int depth = breadCrumb.Count;

            if (depth == 0)
            {
                hashcode = UninitializedHashCodeValue;
                return;
            }

            var finalComponent = breadCrumb[depth - 1];
            // Only depth and last id count: for ints [4, 9] the hash is 2 ^ 9 = 11, and [5, 9]
            // collides, leaving the loop in Equals to tell them apart.
            hashcode = depth ^ finalComponent.GetHashCode();
        }

        public override string ToString()
        {
            StringBuilder pathText = new StringBuilder();
            // Every id, the first included, is preceded by a space, so [4, 9] becomes " 4 9".
            for(int i = 0; i < breadCrumb.Count; i++)
            {
                pathText.Append(" ");
                pathText.Append(breadCrumb[i]);
            }
            return pathText.ToString();
        }

        public void  FromString(string serializedPath)
        {
 	        // Index 0 is skipped because ToString's leading space makes the first token empty;
 	        // parsed ids are appended to whatever the path already holds.
 	        string[] componentIds = serializedPath.Split(new[] {' '});
            for(int i = 1; i < componentIds.Length; i++)
            {
                T id = ParseIdText(componentIds[i]);
                AddId(id);
            }
        }

        public T this[int index]
        {
            get { return breadCrumb[index]; }
        }

        public void VerifyLastId(T id)
        {
            // An empty path throws from the index of -1 rather than with this message.
            if (!id.Equals(breadCrumb[breadCrumb.Count - 1]))
                throw new Exception("Bad Breadcrumb: Component does not match last Id");
        }

        public void VerifyLastIdIsNotRepeated()
        {
            int count = breadCrumb.Count;
            if (count > 1)
            {
                // Only the last two ids are compared.
                if (breadCrumb[count - 2].Equals(breadCrumb[count - 1]))
                {
                    throw new Exception("Bad Breadcrumb: doubled up Ids");
                }
            }           
        }
    }
}
