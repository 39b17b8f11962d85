using System.Collections.Generic;
using System.IO;

/// <summary>
/// Additional on/off flags of a profile: which GUI places the player has visited and which
/// tutorial parts are done.
/// </summary>
public class ProfileBoolData
{
    public enum GuiVisitationFlag
    {
        Shop,
        Spellbook,
        Tavern,
        Tutorials
    }

    private Profile owner;
    private HashSet<int> visitedGui = new HashSet<int>();
    private HashSet<int> tutorialProgress = new HashSet<int>();

    public ProfileBoolData(Profile owner)
    {
        this.owner = owner;
    }

    public bool GetGuiVisitationFlag(GuiVisitationFlag flag)
    {
        return this.visitedGui.Contains((int)flag);
    }

    public void SetGuiVisitationFlag(GuiVisitationFlag flag, bool value)
    {
        if (Set(this.visitedGui, (int)flag, value))
            this.owner.SendUpdate();
    }

    public bool GetTutorialProgress(int partId)
    {
        return this.tutorialProgress.Contains(partId);
    }

    public void SetTutorialProgress(int partId, bool value)
    {
        if (Set(this.tutorialProgress, partId, value))
            this.owner.SendUpdate();
    }

    public void Write(BinaryWriter writer)
    {
        Write(writer, this.visitedGui);
        Write(writer, this.tutorialProgress);
    }

    public void Read(ProfileImplementation.FileVersion version, BinaryReader reader)
    {
        Read(reader, this.visitedGui);
        Read(reader, this.tutorialProgress);
    }

    private static bool Set(HashSet<int> set, int key, bool value)
    {
        return value ? set.Add(key) : set.Remove(key);
    }

    private static void Write(BinaryWriter writer, HashSet<int> set)
    {
        writer.Write(set.Count);
        foreach (int key in set)
            writer.Write(key);
    }

    private static void Read(BinaryReader reader, HashSet<int> set)
    {
        set.Clear();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
            set.Add(reader.ReadInt32());
    }
}
