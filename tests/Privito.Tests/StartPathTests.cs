using MilaVio.Sequence;
using MilaVio.Sequence.Observation;
using Xunit;

namespace Privito.Tests;

// Jobs followed from the main window's own windows, through the built Privito.dll.
public class StartPathTests
{
    [Fact]
    public void Sequence_item_removed_in_the_editor_leaves_the_others_runnable_in_order()
    {
        // as Window_SequenceEditor: items added with the next free ID, the middle row removed by its ID
        var seq = new RallazoSequence_Observation();
        foreach (string name in new[] { "Dark", "Flat", "Light" })
            seq.AddSequenceItem(new SequenceItem_Observation { NAME = name, ID = seq.GetNewId() });
        seq.RemoveSequenceItem(seq.dicSequence[1].ID);

        // the sequence run reads dicSequence[0 .. Count-1]; the rows keep their order and IDs follow them
        Assert.Equal(new[] { "Dark", "Light" }, Enumerable.Range(0, seq.dicSequence.Count).Select(i => seq.dicSequence[i].NAME));
        Assert.Equal(new[] { 0, 1 }, seq.dicSequence.Values.Select(item => item.ID));
        Assert.Equal(2, seq.GetNewId());
    }
}
