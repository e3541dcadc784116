/*
 * Scene node whose world transform follows one bone of an actor, with the bone index taken from
 * Tag.
 */
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace ExEngine.SceneGraph
{
    public class ExJointNode : ExNode
    {
        ExActorNode actorNode;

        public ExJointNode( string name, ExActorNode actorNode )
            : base( name )
        {
            worldIsUpdated = false;
            this.actorNode = actorNode;
        }

        protected override void UpdateWorldTransformation()
        {
            if( worldIsUpdated )
                return;

            worldIsUpdated = true;

            // The bone transform comes first, then the actor's world, so the joint follows both
            // the skeleton and the actor; the result is cached until worldIsUpdated is cleared.
            world = actorNode.CalculateLocalBoneTransform( (int)Tag ) * actorNode.GetWorldTransform();
        }
    }
}
