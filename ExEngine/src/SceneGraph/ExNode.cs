/*
 * Builds a tree of nodes where each node holds a list of child slots and a local transformation,
 * and derives its world matrix lazily as its local matrix times its parent's world matrix. The
 * world matrix is cached behind a flag; each setter that changes the local transformation or a
 * parent link clears that flag on the node and its subtree, and the next GetWorldTransform call
 * rebuilds it up the parent chain. Detaching leaves a null slot instead of shifting the list, so
 * child indexes stay stable and later attaches refill the first free slot. Cloning copies the
 * whole subtree through the virtual Clone method.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ExEngine.SceneGraph
{
    public class ExNode :
        ExObject
    {
        protected bool hide;
        private uint tag;
        /// <summary>
        /// Set by the attach, detach and SetChild methods; null for a root or a detached node.
        /// </summary>
        protected ExNode parent;
        /// <summary>
        /// Child slots; entries can be null after a detach, and the loops over this list skip or
        /// keep those holes.
        /// </summary>
        protected List<ExNode> child = new List<ExNode>();
        protected ExTransformation local;
        /// <summary>
        /// Cached world matrix, valid only while worldIsUpdated is true; read it through
        /// GetWorldTransform.
        /// </summary>
        protected Matrix world = Matrix.Identity;
        protected bool worldIsUpdated = false;

        /// <summary>
        /// Deep copy used by Clone: each non-null child is cloned through its own virtual Clone, so
        /// subclasses keep their types, and null slots stay null so indexes match the source. The
        /// copy's own parent is left null and its world cache starts stale.
        /// </summary>
        internal ExNode(ExNode node)
            : base(node)
        {
            this.local = node.local;
            this.hide = node.hide;
            this.tag = node.tag;
            this.child.Clear();
            this.child.Capacity = node.ChildCapacity;
            for (int i = 0; i < node.ChildCount; i++)
            {
                ExNode sourceChild = node.GetChild(i);
                if (sourceChild == null)
                {
                    this.child.Add(null);
                    continue;
                }
                // The parent link is set directly rather than through AttachChild, which would
                // fill the first null slot and break the index match with the source.
                ExNode newNode = sourceChild.Clone();
                newNode.Parent = this;
                this.child.Add(newNode);
            }
        }

        public ExNode(string name)
            : base(name)
        {
            this.local.Reset();
        }

        // Clone
        public virtual ExNode Clone()
        {
            // Subclasses override Clone to call their own copy constructor; this base version
            // produces a plain ExNode.
            ExNode node = new ExNode(this);
            return node;
        }

        public bool Hide
        {
            get { return this.hide; }
            set { this.hide = value; }
        }

        public uint Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }

        public ExNode Parent
        {
            get { return this.parent; }
            internal set { this.parent = value; }
        }

        public int ChildCount
        {
            get { return this.child.Count; }
        }

        public int ChildCapacity
        {
            get { return this.child.Capacity; }
        }

        /// <summary>
        /// Reparents a node while keeping its placement: TransformLocal receives the old parent's
        /// world matrix times the inverse of this node's world matrix, which maps the old parent's
        /// space into this node's space, or only the inverse when there is no old parent. Example
        /// with pure translations: old parent at (5,0,0) and this node at (2,0,0) give a
        /// translation of (3,0,0).
        /// </summary>
        public int AttachChildWrt(ExNode node)
        {
            if (node.Parent != null)
            {
                node.TransformLocal(node.Parent.GetWorldTransform() *
                    Matrix.Invert(GetWorldTransform()));
                node.Parent.DetachChild(node);
            }
            else
            {
                node.TransformLocal(Matrix.Invert(GetWorldTransform()));
            }
            return AttachChild(node);
        }

        /// <summary>
        /// Sets the parent, marks the subtree stale, then fills the first null slot or appends; the
        /// returned index is the slot used. Example: slots [A, null, C] put the node at 1. Unlike
        /// AttachChildWrt, this does not remove the node from another parent's list.
        /// </summary>
        public int AttachChild(ExNode node)
        {
            node.Parent = this;
            node.InvalidateWorldUpdate();
            for (int i = 0; i < this.child.Count; i++)
            {
                if (this.child[i] == null)
                {
                    this.child[i] = node;
                    return i;
                }
            }
            this.child.Add(node);
            return this.child.Count - 1;
        }

        /// <summary>
        /// Clears the first matching slot to null instead of removing it, so other children keep
        /// their indexes; returns that index, or -1 for a null node or one not held here.
        /// </summary>
        public int DetachChild(ExNode node)
        {
            if (node != null)
            {
                node.InvalidateWorldUpdate();
                for (int i = 0; i < this.child.Count; i++)
                {
                    if (this.child[i] == node)
                    {
                        node.Parent = null;
                        this.child[i] = null;
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// i must be in range, since the list indexer is used unchecked; an empty slot returns null
        /// and changes nothing.
        /// </summary>
        public ExNode DetachChildAt(int i)
        {
            ExNode node = this.child[i];
            if (node != null)
            {
                node.InvalidateWorldUpdate();
                node.Parent = null;
                this.child[i] = null;
            }
            return node;
        }

        /// <summary>
        /// Slots are nulled but kept, so ChildCount is unchanged and AttachChild refills them from
        /// index 0.
        /// </summary>
        public void DetachAllChild()
        {
            for (int i = 0; i < this.child.Count; i++)
            {
                if (this.child[i] != null)
                {
                    this.child[i].InvalidateWorldUpdate();
                    this.child[i].Parent = null;
                    this.child[i] = null;
                }
            }
        }

        /// <summary>
        /// An in-range index replaces the slot and returns the previous occupant with its parent
        /// cleared; any other index, including a negative one, appends the node and returns null.
        /// </summary>
        public ExNode SetChild(int i, ExNode node)
        {
            if (node != null)
            {
                node.InvalidateWorldUpdate();
            }
            if (0 <= i && i < this.child.Count)
            {
                ExNode pPreview = this.child[i];
                if (pPreview != null)
                {
                    pPreview.Parent = null;
                }
                if (node != null)
                {
                    node.Parent = this;
                }
                this.child[i] = node;
                return pPreview;
            }
            node.Parent = this;
            this.child.Add(node);
            return null;
        }

        /// <summary>
        /// Out-of-range indexes return null, the same as an empty slot.
        /// </summary>
        public ExNode GetChild(int i)
        {
            if (0 <= i && i < this.child.Count)
            {
                return this.child[i];
            }
            return null;
        }

        /// <summary>
        /// Counts all non-null descendants recursively. Example: two children, one of which has
        /// three children, gives 2 + 3 = 5.
        /// </summary>
        public virtual int GetChildrenCount()
        {
            int iChildren = 0;
            for (int i = 0; i < this.child.Count; i++)
            {
                if (this.child[i] != null)
                {
                    iChildren++;
                    iChildren += this.child[i].GetChildrenCount();
                }
            }
            return iChildren;
        }

        public bool WorldIsUpdated
        {
            get { return this.worldIsUpdated; }
        }

        internal ExTransformation Local
        {
            get { return this.local; }
        }

        /// <summary>
        /// Recomputes only when stale; the parent's GetWorldTransform runs first, so a chain of
        /// stale ancestors is rebuilt from the root down. In XNA's row-vector convention, local
        /// times parent world applies the local transform before the parent's.
        /// </summary>
        protected virtual void UpdateWorldTransformation()
        {
            if (this.worldIsUpdated)
                return;

            if (this.parent == null)
            {
                this.worldIsUpdated = true;
                this.world = this.local.GetMatrix();
                return;
            }
            this.world = this.local.GetMatrix() * parent.GetWorldTransform();
            this.worldIsUpdated = true;
        }

        /// <summary>
        /// Recurses only into children still marked up to date, relying on a stale node's subtree
        /// having been marked stale with it.
        /// </summary>
        public virtual void InvalidateWorldUpdate()
        {
            this.worldIsUpdated = false;

            for (int i = 0; i < this.child.Count; i++)
            {
                ExNode node = this.child[i];
                if (node != null && node.WorldIsUpdated)
                {
                    node.InvalidateWorldUpdate();
                }
            }
        }

        /// <summary>
        /// Expresses the given node's world matrix in this node's space. Example with pure
        /// translations: this node at (2,0,0) and the other at (5,0,0) give a translation of
        /// (3,0,0).
        /// </summary>
        public Matrix GetRelativeMatrix(ExNode node)
        {
            Matrix mat = node.GetWorldTransform() * 
                Matrix.Invert(this.GetWorldTransform());
            return mat;
        }

        public Vector3 GetRelativePosition(ExNode node)
        {
            return GetRelativeMatrix(node).Translation;
        }

        public void GetRelativeTransform(ExNode node,
                                         out Vector3 scale,
                                         out Quaternion rotation,
                                         out Vector3 translation)
        {
            GetRelativeMatrix(node).
                Decompose(out scale, out rotation, out translation);
        }

        public Matrix GetWorldTransform()
        {
            this.UpdateWorldTransformation();
            return this.world;
        }

        public Vector3 GetWorldPosition()
        {
            return GetWorldTransform().Translation;
        }

        /// <summary>
        /// Each setter from here on edits the local transformation and then invalidates the cache;
        /// without that call this node and its descendants would keep the old world matrix.
        /// </summary>
        public void SetLocalScale(float scale)
        {
            this.local.SetScale(scale);
            InvalidateWorldUpdate();
        }

        public void SetLocalScale(Vector3 scale)
        {
            this.local.SetScale(scale);
            InvalidateWorldUpdate();
        }

        public void SetLocalScaleX(float scaleX)
        {
            this.local.SetScaleX(scaleX);
            InvalidateWorldUpdate();
        }

        public void SetLocalScaleY(float scaleY)
        {
            this.local.SetScaleY(scaleY);
            InvalidateWorldUpdate();
        }

        public void SetLocalScaleZ(float scaleZ)
        {
            this.local.SetScaleZ(scaleZ);
            InvalidateWorldUpdate();
        }

        public Vector3 GetLocalScale()
        {
            return this.local.Scale;
        }
        
        public void SetLocalTranslate(Vector3 translate)
        {
            this.local.SetTranslate(translate);
            InvalidateWorldUpdate();
        }

        public void SetLocalTranslateX(float translateX)
        {
            this.local.SetTranslateX(translateX);
            InvalidateWorldUpdate();
        }

        public void SetLocalTranslateY(float translateY)
        {
            this.local.SetTranslateY(translateY);
            InvalidateWorldUpdate();
        }

        public void SetLocalTranslateZ(float translateZ)
        {
            this.local.SetTranslateZ(translateZ);
            InvalidateWorldUpdate();
        }

        public void AddTranslate(Vector3 translate)
        {
            this.local.AddTranslate(translate);
            InvalidateWorldUpdate();
        }

        public void AddTranslateX(float translateX)
        {
            this.local.AddTranslateX(translateX);
            InvalidateWorldUpdate();
        }

        public void AddTranslateY(float translateY)
        {
            this.local.AddTranslateY(translateY);
            InvalidateWorldUpdate();
        }

        public void AddTranslateZ(float translateZ)
        {
            this.local.AddTranslateZ(translateZ);
            InvalidateWorldUpdate();
        }

        public void AddLocalTranslate(Vector3 translate)
        {
            this.local.AddTranslate(translate);
            InvalidateWorldUpdate();
        }

        public void AddLocalTranslateX(float translateX)
        {
            this.local.AddTranslateX(translateX);
            InvalidateWorldUpdate();
        }

        public void AddLocalTranslateY(float translateY)
        {
            this.local.AddTranslateY(translateY);
            InvalidateWorldUpdate();
        }

        public void AddLocalTranslateZ(float translateZ)
        {
            this.local.AddTranslateZ(translateZ);
            InvalidateWorldUpdate();
        }

        public void Translate(Vector3 translate)
        {
            // TransformNormal applies the local matrix without its translation, so the offset
            // follows the node's own rotated axes rather than the parent's.
            this.local.AddTranslate(Vector3.TransformNormal(translate, GetLocalTransform()));
            InvalidateWorldUpdate();
        }
        
        public void TranslateX(float translateX)
        {
            // Right, Up and Backward are rows of the local matrix, so these move along the node's
            // own axes; XNA counts +Z as Backward.
            this.local.AddTranslate(translateX * GetLocalTransform().Right);
            InvalidateWorldUpdate();
        }

        public void TranslateY(float translateY)
        {
            this.local.AddTranslate(translateY * GetLocalTransform().Up);
            InvalidateWorldUpdate();
        }

        public void TranslateZ(float translateZ)
        {
            this.local.AddTranslate(translateZ * GetLocalTransform().Backward);
            InvalidateWorldUpdate();
        }

        public Vector3 GetLocalTranslate()
        {
            return this.local.Translate;
        }

        public void SetLocalRotate(Vector3 rotate)
        {
            this.local.SetRotate(rotate);
            InvalidateWorldUpdate();
        }

        public void SetLocalRotate(Quaternion rotate)
        {
            this.local.SetRotate(rotate);
            InvalidateWorldUpdate();
        }

        public void AddRotate(Quaternion rotate)
        {
            this.local.AddRotate(rotate);
            InvalidateWorldUpdate();
        }

        public void AddRotateX(float rotateX)
        {
            this.local.AddRotateX(rotateX);
            InvalidateWorldUpdate();
        }
        
        public void AddRotateY(float rotateY)
        {
            this.local.AddRotateY(rotateY);
            InvalidateWorldUpdate();
        }

        public void AddRotateZ(float rotateZ)
        {
            this.local.AddRotateZ(rotateZ);
            InvalidateWorldUpdate();
        }

        public void AddLocalRotateX(float rotateX)
        {
            // The axis is normalized because the matrix rows need not be unit length, and the
            // angle is converted from degrees to radians.
            this.local.AddRotate(Quaternion.CreateFromAxisAngle(Vector3.Normalize(GetLocalTransform().Right), 
                MathHelper.ToRadians(rotateX)));
            InvalidateWorldUpdate();
        }

        public void AddLocalRotateY(float rotateY)
        {
            this.local.AddRotate(Quaternion.CreateFromAxisAngle(Vector3.Normalize(GetLocalTransform().Up), 
                MathHelper.ToRadians(rotateY)));
            InvalidateWorldUpdate();
        }

        public void AddLocalRotateZ(float rotateZ)
        {
            this.local.AddRotate(Quaternion.CreateFromAxisAngle(Vector3.Normalize(GetLocalTransform().Backward), 
                MathHelper.ToRadians(rotateZ)));
            this.InvalidateWorldUpdate();
        }

        public Quaternion GetLocalRotate()
        {
            return this.local.Rotate;
        }

        public void TransformLocal(Matrix mat)
        {
            this.local.Transform(mat);
            InvalidateWorldUpdate();
        }

        public Matrix GetLocalTransform()
        {
            return this.local.GetMatrix();
        }

        internal void ForceSetLocalTransform(ref Matrix mat)
        {
            this.local.ForceSetMatrix(ref mat);
            InvalidateWorldUpdate();
        }

        public Vector3 GetLocalDirection()
        {
            return this.local.GetDirection();
        }

        public void SetLocalDirection(Vector3 direction)
        {
            this.local.SetDirection(direction);
            InvalidateWorldUpdate();
        }

        public void SetDirection(Vector3 directionInWorld)
        {
            // A root node has no parent space, so the world direction is used as the local one.
            if (parent == null)
            {
                SetLocalDirection(directionInWorld);
                return;
            }
            // The inverse parent world matrix turns the direction into parent space without
            // translation; the result is renormalized because the parent's scale can change its
            // length.
            Vector3 vDirectionInLocal = Vector3.TransformNormal(directionInWorld,
                Matrix.Invert(this.parent.GetWorldTransform()));
            vDirectionInLocal.Normalize();
            SetLocalDirection(vDirectionInLocal);
        }

        public void LookAt(Vector3 posInWorld)
        {
            // Points from this node's world position to the target, so a target at the node's own
            // position gives a zero vector.
            SetDirection(posInWorld - GetWorldPosition());
        }

        public virtual void Apply(GameTime gameTime, ExSceneGraphFunctor func)
        {
            // Hands this node to the functor; subclasses can override to change how a functor
            // reaches them.
            func.Apply(gameTime, this);
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }
}
