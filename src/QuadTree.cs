/*
 * A region quadtree for rectangles. An item goes into the deepest child that fully encloses its
 * area, and items that straddle a split stay in the parent. A node splits into four equal
 * quadrants once it holds more than maxItemsPerNode items and is wider than one unit, then
 * reinserts its items. Each item records its node and the root, which lets QuadTreePositionItem
 * move itself by removing itself from its node and reinserting from the root. GetItems descends
 * only into nodes whose bounds meet the query area.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BeeStruction
{
    /// <summary>
    /// Holds items by area. A node keeps up to maxItemsPerNode items before it splits into four.
    /// </summary>
    public class QuadTree<T>
    {
        private FRect bounds;
        private int maxItems;
        private List<QuadTreePositionItem<T>> items = new List<QuadTreePositionItem<T>>();
        private QuadTree<T>[] children;
        /// <summary>
        /// Every child receives the root, so any item can be reinserted from the top.
        /// </summary>
        private QuadTree<T> root;

        public QuadTree(FRect bounds, int maxItemsPerNode)
        {
            this.bounds = bounds;
            maxItems = maxItemsPerNode;
            root = this;
        }

        /// <summary>
        /// Chains to the public constructor, which sets root to this node, then replaces it with
        /// the real root.
        /// </summary>
        private QuadTree(FRect bounds, int maxItemsPerNode, QuadTree<T> root) : this(bounds, maxItemsPerNode)
        {
            this.root = root;
        }

        public void Insert(QuadTreePositionItem<T> item)
        {
            if (children != null)
            {
                // The first enclosing child wins. Because Encloses is inclusive, an item lying
                // exactly on a midline can fit two children and goes to the earlier one.
                foreach (QuadTree<T> child in children)
                {
                    if (child.Encloses(item.Rect))
                    {
                        child.Insert(item);
                        return;
                    }
                }
            }
            // Reached when no child encloses the item or there are no children yet. An item
            // reaching the root outside its bounds is also kept there.
            items.Add(item);
            item.node = this;
            item.tree = root;
            // With maxItems 4, the fifth item stored triggers the split. The width check stops
            // endless splitting when items pile up in a tiny area, and items that still straddle
            // children can leave a node over the limit.
            if (children == null && items.Count > maxItems && bounds.BottomRight.X - bounds.TopLeft.X > 1)
                split();
        }

        private bool Encloses(FRect r)
        {
            return r.Left >= bounds.Left && r.Right <= bounds.Right && r.Top >= bounds.Top && r.Bottom <= bounds.Bottom;
        }

        private void split()
        {
            // The children are ordered top-left, top-right, bottom-left, bottom-right.
            Vector2 mid = (bounds.TopLeft + bounds.BottomRight) / 2;
            children = new QuadTree<T>[] {
                new QuadTree<T>(new FRect(bounds.TopLeft, mid), maxItems, root),
                new QuadTree<T>(new FRect(bounds.Top, mid.X, mid.Y, bounds.Right), maxItems, root),
                new QuadTree<T>(new FRect(mid.Y, bounds.Left, bounds.Bottom, mid.X), maxItems, root),
                new QuadTree<T>(new FRect(mid, bounds.BottomRight), maxItems, root) };
            // items is swapped out first because Insert on this node appends to items. Now that
            // children exist, the reinserts cannot split this node again.
            List<QuadTreePositionItem<T>> old = items;
            items = new List<QuadTreePositionItem<T>>();
            foreach (QuadTreePositionItem<T> item in old)
                Insert(item);
        }

        internal void Remove(QuadTreePositionItem<T> item)
        {
            // Only this node's list is searched.
            items.Remove(item);
        }

        /// <summary>
        /// Adds to found every item whose area meets the given area.
        /// </summary>
        public void GetItems(FRect area, ref List<QuadTreePositionItem<T>> found)
        {
            // A node whose bounds miss the area is skipped together with its whole subtree.
            if (!bounds.Intersects(area)) return;
            foreach (QuadTreePositionItem<T> item in items)
                if (item.Rect.Intersects(area)) found.Add(item);
            if (children != null)
                foreach (QuadTree<T> child in children)
                    child.GetItems(area, ref found);
        }
    }

    /// <summary>
    /// An item in a QuadTree: its parent object, the centre of its area and the area's size.
    /// Moving it moves it in the tree.
    /// </summary>
    public class QuadTreePositionItem<T>
    {
        public T Parent;
        private Vector2 position;
        private Vector2 size;
        internal QuadTree<T> node, tree;

        public QuadTreePositionItem(T parent, Vector2 position, Vector2 size)
        {
            Parent = parent;
            this.position = position;
            this.size = size;
        }

        internal FRect Rect
        {
            // Centred on position: position (10, 10) and size (4, 2) give (8, 9) to (12, 11).
            get { return new FRect(position - size / 2, position + size / 2); }
        }

        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
                // Any position change re-files the item from the root, even if it still fits its
                // current node.
                if (node != null)
                {
                    // Only when the item is in a tree; otherwise just the position is stored.
                    node.Remove(this);
                    tree.Insert(this);
                }
            }
        }

        public void Delete()
        {
            if (node != null) node.Remove(this);
            // Clearing node stops later Position changes from reinserting the item.
            node = null;
        }
    }
}
