// Stand-in for the game's merchant screen character: a spine sprite that plays its idle on ready.
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;

namespace MegaCrit.Sts2.Core.Nodes.Screens.Shops;

public class NMerchantCharacter : Node2D
{
    public NMerchantCharacter(SpineSkeletonDataResource? skeletonData)
    {
        var spineSprite = new SpineSprite { Name = "SpineSprite", SkeletonDataRes = skeletonData };
        spineSprite.AddChild(new Node2D { Name = "HeadBoneNode" });
        AddChild(spineSprite);
    }

    public override void _Ready()
    {
        new MegaSprite(GetChild(0)).GetAnimationState().SetAnimation("relaxed_loop", true);
    }
}
