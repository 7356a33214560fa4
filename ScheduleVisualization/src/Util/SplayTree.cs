namespace Synoro.OptimizationSuite.Visualization.Util
{

    using System;

    using System.Collections;

    using System.Collections.Generic;





    /// <summary>

    ///     This class provides a basic implementation of a top-down splay tree.

    /// </summary>
    /// <description>

    ///         A splay tree gives its most recently used items quick access.  It is most useful for implementing caches.

    ///     <p>
    /// 
    /// "<a href="http://www.ddj.com/articles/1986/8601/8601c/8601c.htm">
    ///         Self-adjusting Binary Search Trees
    ///     </a>"
    ///         Sleator and Tarjan,  JACM Volume 32, No 3, July 1985, pages 652-686.
    ///          </p>

    /// </description>

    public class SplayTree<Key, Value> : IEnumerable<SplayTree<Key, Value>.Entry> where Key : System.IComparable
    {
        #region sub classes



        /// <summary>

        /// An entry of the tree, holding a key, a value and its subtrees.

        /// It is also used for the header of an splay tree.   However, header.key and header.value

        /// are never allowed to be accessed.

        /// There is no key setter.  You must delete and re-insert the entry to change a key.

        /// </summary>

        [Serializable]
        public class Entry : IEnumerable<SplayTree<Key, Value>.Entry>
        {
            #region variables

            /// <summary>

            /// key for this entry.  No setter;  if you change it the tree becomes corrupt.

            /// </summary>
            public Key key;

            /// <summary>

            /// value for this entry.

            /// </summary>
            public Value value;

            /// <summary>

            /// Left subtree

            /// </summary>
            public Entry left;

            /// <summary>

            /// Right subtree

            /// </summary>
            public Entry right;

            #endregion






            #region Constructors

            /// <summary>

            /// Construct an entry

            /// </summary>
            /// <paramref name="key"></paramref>
            /// <paramref name="value"></paramref>
            public Entry(Key key, Value value)
            {
                this.key = key;
                this.value = value;
            }



            /// <summary>

            /// Private constructor called only by Entry.Clone.  It copies the given subtrees.

            /// </summary>
            /// <paramref name="key"></paramref>
            /// <paramref name="value"></paramref>
            /// <paramref name="left"></paramref>
            /// <paramref name="right"></paramref>
            private Entry(Key key, Value value, Entry left, Entry right)
            {
                // This copies recursively, so the recursion depth equals the height of the tree.
                // Max, Min and the enumerator recurse the same way.
                this.key = key;
                this.value = value;
                if (left != null)
                {
                    this.left = left.Clone();
                }
                if (right != null)
                {
                    this.right = right.Clone();
                }
            }



            #endregion



            /// <summary>

            /// Return the key for this entry

            /// </summary>
            public Key Key
            {
                get { return key; }
            }



            /// <summary>

            /// Return the value of this entry

            /// </summary>
            public Value Value
            {
                get { return value; }
                set { this.value = value; }
            }



            /// <summary>

            /// Return the entry with the greatest key in this subtree.

            /// </summary>
            public Entry Max()
            {
                if (right == null)
                {
                    return this;
                }
                return right.Max();
            }



            /// <summary>

            /// Return the entry with the least key in this subtree.

            /// </summary>
            public Entry Min()
            {
                if (left == null)
                {
                    return this;
                }
                return left.Min();
            }



            /// <summary>

            /// Returns a copy of this subtree.

            /// </summary>
            public Entry Clone()
            {
                return new Entry(key, value, left, right);
            }



            /// <summary>
            /// This writes the subtree in the form (key/value left . right).
            /// </summary>
            public void Print()
            {
                Console.Write("({0}/{1} ", key, value);
                if (left != null) left.Print();
                Console.Write(".");
                if (right != null) right.Print();
                Console.Write(")");
            }



            /// <summary>
            /// This yields in order (left, self, right), which gives ascending keys. Each item
            /// passes up through one nested iterator per level of depth.
            /// </summary>
            public IEnumerator<Entry> GetEnumerator()
            {
                if (left != null)
                    foreach (var k in left)
                    {
                        yield return k;
                    }
                yield return this;
                if (right != null)
                    foreach (var k in right)
                    {
                        yield return k;
                    }

            }



            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }



        #endregion




        /// <summary>

        /// Number of entries in this tree

        /// </summary>
        private int count;



        /// <summary>

        /// The root of this tree.   May be null if the tree is empty.

        /// </summary>
        private Entry root;



        /// <summary>

        /// Prints the entire tree to the console, for debugging purposes.

        /// </summary>
        public void Print()
        {
            root.Print();
        }




        /// <summary>

        /// Equivalent to return find(key) != null: tells you whether this tree contains a given key.

        /// </summary>
        /// <paramref name="key"></paramref>
        public bool ContainsKey(Key key)
        {
            return (Find(key) != null);
        }



        /// <summary>

        /// Return the number of entries in this tree

        /// </summary>

        public int Count { get { return count; } }



        /// <summary>

        /// Returns an enumeration of the entries in this tree, in ascending key order.

        /// </summary>

        public IEnumerator<Entry> GetEnumerator()
        {
            if (root == null)
            {
                return new EmptyEnumerator<Entry>();
            }
            return root.GetEnumerator();
        }



        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        #region constructors

        /// <summary>

        /// Constructs a new empty tree

        /// </summary>
        public SplayTree()
        {
            root = null;
        }



        /// <summary>

        /// Constructs a new tree with the same entries as another

        /// </summary>
        /// <paramref name="other"></paramref>
        public SplayTree(SplayTree<Key, Value> other)
        {
            // This makes a deep copy of the nodes, so inserts and removes on one tree do not
            // affect the other. Values of reference type still point to the same objects.
            root = other.root == null ? null : other.root.Clone();
            count = other.count;
        }

        #endregion


        #region insert
        /// <summary>

        /// Associates the specified value with the specified key in this tree.

        /// If the tree previously contained a mapping for this key,

        /// the old value is replaced by the specified value.

        /// </summary>
        /// <param name="key">key with which the specified value is to be associated.</param>
        /// <param name="value">value to be associated with the specified key.</param>
        public void Insert(Key key, Value value)
        {
            if (root == null)
            {
                //Empty tree
                root = new Entry(key, value);
                count++;
                return;
            }

            // After the splay the root is the key itself or its nearest neighbour. So every key in
            // root.left is below the new key (when cmp < 0), and the tree can be split cleanly
            // around it.
            Splay(key);
            int cmp = key.CompareTo(root.key);

            // An existing key keeps its entry and only takes the new value, so count is left
            // unchanged.
            if (cmp == 0)
            {
                /*
                  In this case, we don't allow duplicates.  The current implementation
                  won't be able to handle duplicates, since we need to know which one
                  we found.
                  If you REALLY want to allow duplicates, you should store a vector
                  of Objects at nodes.
                  */
                root.value = value;
            }
            else
            {
                Entry n = new Entry(key, value);
                count++;
                // Example: the root is 5, its left child is 2, and 3 is inserted. 3 becomes the
                // root, with 2 on its left and 5 on its right, and 5 loses its left child.
                if (cmp < 0)
                {
                    n.left = root.left;
                    n.right = root;
                    root.left = null;
                }
                else
                {
                    n.right = root.right;
                    n.left = root;
                    root.right = null;
                }
                root = n;
            }
        }

        #endregion

        #region remove
        /// <summary>

        /// Removes mapping for this key from this map if present.

        /// </summary>
        /// <paramref name="key"></paramref>
        public void Remove(Key key)
        {
            // This splays before the emptiness check, so removing from an empty tree fails inside
            // Splay rather than with the "not found" message.
            Splay(key);

            int cmp = key.CompareTo(root.key);
            if (cmp != 0)
            {
                throw new Exception("item not found: " + key);
            }

            if (root.left == null)
            {
                //No left sub tree; ok to simply use right subtree as root
                root = root.right;
                count--;
            }
            else
            {
                // root.right holds all keys above the removed one and is kept aside while the left
                // side is restructured.
                Entry deleted = root.right;

                //Get the tree with key >= this key, and call splay, forcing this to the root
                root = root.left;
                // Every key in the left subtree is below the removed key, so this splay lifts its
                // maximum to the root. That root then has no right child and can take the saved
                // subtree.
                Splay(key);

                //insert the right subtree
                root.right = deleted;
                count--;
            }
        }

        #endregion

        #region find
        /// <summary>

        /// If this key has a value in the tree, returns the corresponding entry.  Otherwise

        /// returns null.

        /// </summary>
        /// <paramref name="key"></paramref>
        public Entry Find(Key key)
        {
            if (root == null)
            {
                //Empty Tree
                return null;
            }

            Splay(key);

            // This compares in the reverse direction of Insert; only equality matters here.
            int cmp = root.key.CompareTo(key);
            if (cmp != 0)
            {
                return null;
            }

            return root;
        }

        #endregion

        #region header_methods

        /// <summary>

        /// Return true if this collection contains no entries.

        /// </summary>
        public bool IsEmpty()
        {
            return root == null;
        }



        /// <summary>

        /// Return the value corresponding to this key.

        /// </summary>
        /// <paramref name="key"></paramref>
        public Value At(Key key)
        {
            Entry ent = Find(key);

            if (ent == null)
            {
                throw new Exception("item not found: " + key);
            }

            return ent.value;
        }

        public void Set(Key key, Value value)
        {
            Insert(key, value);
        }

        public Value this[Key key]
        {
            get { return At(key); }
            set { Set(key, value); }
        }

        #endregion

        #region splay

        /// <summary>

        /// Splays the tree at a given key.  This operation restructures the tree so that

        /// the root contains the largest key less than or equal to the key requested, and

        /// the next node contains the next key.

        /// This strategy keeps recently accessed nodes at the top of the tree--giving them

        /// quicker access.

        /// </summary>
        /// <paramref name="key"></paramref>
        private void Splay(Key key)
        {
            // l and r both start at a fresh header: links made through l.right collect the
            // nodes with keys below the key, and links through r.left collect those above it.
            // Because l and r only move away from the header after the first link, header.right
            // ends up as the top of the "smaller" tree and header.left as the top of the "larger"
            // tree.
            Entry header = new Entry(default(Key), default(Value));
            Entry l = header;
            Entry r = header;
            Entry t = root;

            while (true)
            {
                int cmp;
                // This requires a non-empty tree, because t starts at root. Callers that can run
                // on an empty tree check root first.
                cmp = key.CompareTo(t.key);
                if (cmp < 0)
                {
                    if (t.left == null)
                    {
                        break;
                    }
                    int cmp2 = key.CompareTo(t.left.key);

                    // There are two steps the same way (zig-zig), so it rotates first and then
                    // links. This is what keeps later accesses on the path cheap.
                    if (cmp2 < 0)
                    {
                        /* rotate right */

                        Entry y = t.left;
                        t.left = y.right;
                        y.right = t;
                        t = y;

                        // After the rotation the key may sit below every remaining node, so the
                        // search stops with t as the new root.
                        if (t.left == null)
                        {
                            break;
                        }
                    }

                    /* link right */
                    r.left = t;
                    r = t;
                    t = t.left;
                }
                else if (cmp > 0)
                {
                    if (t.right == null)
                    {
                        break;
                    }

                    int cmp2 = key.CompareTo(t.right.key);

                    if (cmp2 > 0)
                    {
                        /* rotate left */

                        Entry y = t.right;
                        t.right = y.left;
                        y.left = t;
                        t = y;

                        if (t.right == null)
                        {
                            break;
                        }
                    }

                    /* link left */
                    l.right = t;
                    l = t;
                    t = t.right;
                }
                else
                {
                    break;
                }
            }

            // The children t had are split between the two side trees first. Only after that is t
            // given those trees. If the order were reversed, t's own subtrees would be lost.
            l.right = t.left;
            r.left = t.right;
            // header.right is the top of the "smaller" tree and header.left is the top of the
            // "larger" tree. If nothing was linked on a side, that side gets the subtree set on
            // the line above.
            t.left = header.right;
            t.right = header.left;
            // If the key is present it is now at the root. Otherwise the root is the last node on
            // the search path, which can be just below or just above the key.
            root = t;
        }

        #endregion

        #region this_or_before

        /// <summary>

        /// Find if there is an entry at this value.  If it doesn't exists, finds the entry with the biggest value which is still smaller than this.

        /// </summary>
        /// <paramref name="key"></paramref>
        public Entry BeforeOrEqual(Key key)
        {
            Splay(key);

            // The root may lie just above the key. In that case the nearest key below it is the
            // largest one in root.left.
            if (root.key.CompareTo(key) <= 0)
            {
                return root;
            }

            if (root.left != null)
            {
                return root.left.Max();
            }

            return null;
        }

        /// <summary>

        /// Finds the entry with the biggest value which is still smaller than this.

        /// </summary>
        /// <paramref name="key"></paramref>
        public Entry Before(Key key)
        {
            Splay(key);

            // An equal key does not count here, so the search falls through to the left subtree.
            if (root.key.CompareTo(key) < 0)
            {
                return root;
            }

            if (root.left != null)
            {
                return root.left.Max();
            }

            return null;
        }

        #endregion

        #region this_or_after

        /// <summary>

        /// Finds the entry with the smalest value which is still bigger than this.

        /// </summary>
        /// <paramref name="key"></paramref>
        public Entry After(Key key)
        {
            Splay(key);

            // If the root equals the key or lies below it, the answer is the smallest key in
            // root.right.
            if (root.key.CompareTo(key) > 0)
            {
                return root;
            }

            if (root.right != null)
            {
                return root.right.Min();
            }

            return null;
        }

        /// <summary>

        /// Find if there is an entry at this value.  If it doesn't exists, finds the entry with the smalest value which is still bigger than this.

        /// </summary>
        /// <paramref name="key"></paramref>
        public Entry AfterOrEqual(Key key)
        {
            Splay(key);

            if (root.key.CompareTo(key) >= 0)
            {
                return root;
            }

            if (root.right != null)
            {
                return root.right.Min();
            }

            return null;
        }

        #endregion

        #region max_min

        /// <summary>

        /// Return the entry with the least key.

        /// </summary>

        public Entry Min()
        {
            return root.Min();
        }



        /// <summary>

        /// Return the entry with the greatest key.

        /// </summary>

        public Entry Max()
        {
            return root.Max();
        }

        #endregion

        /// <summary>

        /// Returns a copy of this tree

        /// </summary>

        public SplayTree<Key, Value> Clone()
        {
            return new SplayTree<Key, Value>(this);
        }


    }
}
