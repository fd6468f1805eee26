/*
 * Keeps a studio scene being edited (Draft) apart from the scene last committed for output
 * (Applied), with bounded undo and redo stacks of Draft snapshots. Nearly every editing method
 * builds a new scene with a `with` expression and passes it to Edit, which validates it, records
 * the old Draft for undo and clears redo. Preview and ResolveGenericLinkName change scenes without
 * adding history. CommitApplied copies Draft into Applied, and OutputForStart hands out a copy of
 * Applied once it passes the capacity check. Checkpoints deep-copy all four pieces of state so the
 * whole editor can be saved and restored.
 */
using SelvoNor.CoreLogic;

namespace SelvoNor.Studio;

internal sealed class StudioSceneEditor
{
    private readonly List<StudioScene> _undo = new();
    private readonly List<StudioScene> _redo = new();
    internal StudioScene Draft { get; private set; } = new();
    internal StudioScene Applied { get; private set; } = new();
    internal bool CanUndo => _undo.Count != 0;
    internal bool CanRedo => _redo.Count != 0;
    /// <summary>
    /// Compares the encoded forms rather than the objects, so two separately built scenes with
    /// equal content count as unchanged.
    /// </summary>
    internal bool HasChanges => Draft.Encode() != Applied.Encode();

    /// <summary>
    /// Every scene is copied, both the current ones and each history entry, so later edits cannot
    /// reach into a saved checkpoint.
    /// </summary>
    internal StudioSceneEditorCheckpoint CaptureCheckpoint() => new(
        Draft.Copy(),
        Applied.Copy(),
        _undo.Select(value => value.Copy()).ToArray(),
        _redo.Select(value => value.Copy()).ToArray());

    internal void RestoreCheckpoint(StudioSceneEditorCheckpoint checkpoint)
    {
        ArgumentNullException.ThrowIfNull(checkpoint);
        // Every scene is checked before any field is touched, so a rejected checkpoint leaves the
        // editor exactly as it was.
        if (!checkpoint.Draft.IsValid || !checkpoint.Applied.IsValid
            || checkpoint.Undo.Any(value => !value.IsValid)
            || checkpoint.Redo.Any(value => !value.IsValid))
        {
            throw new ArgumentException("Invalid scene editor checkpoint.");
        }
        Draft = checkpoint.Draft.Copy();
        Applied = checkpoint.Applied.Copy();
        _undo.Clear();
        _undo.AddRange(checkpoint.Undo.Select(value => value.Copy()));
        _redo.Clear();
        _redo.AddRange(checkpoint.Redo.Select(value => value.Copy()));
    }

    internal void Edit(StudioScene value)
    {
        if (!value.IsValid) throw new ArgumentException("Invalid scene.");
        // History holds at most 32 entries; the 33rd push drops the oldest snapshot at index 0.
        _undo.Add(Draft.Copy()); if (_undo.Count > 32) _undo.RemoveAt(0);
        // Any new edit discards the redo branch, as redoing onto a scene it was not derived from
        // would mix two histories.
        _redo.Clear(); Draft = value.Copy();
    }

    /// <summary>
    /// Replaces layers with the same Source as `layer` without recording undo history, so repeated
    /// live previews do not flood the stack; Update is the recorded equivalent.
    /// </summary>
    internal void Preview(StudioSceneLayer layer)
    {
        var value = Draft with {Layers = Draft.Layers.Select(existing => existing.Source == layer.Source ? layer : existing).ToArray()};
        if (!value.IsValid) throw new ArgumentException("Invalid scene.");
        Draft = value;
    }

    /// <summary>
    /// Undo and Redo mirror each other: the current Draft is copied onto the opposite stack, and
    /// the popped snapshot becomes Draft. An empty stack is a silent no-op.
    /// </summary>
    internal void Undo(){if(_undo.Count==0)return;_redo.Add(Draft.Copy());Draft=_undo[^1];_undo.RemoveAt(_undo.Count-1);}
    internal void Redo(){if(_redo.Count==0)return;_undo.Add(Draft.Copy());Draft=_redo[^1];_redo.RemoveAt(_redo.Count-1);}

    /// <summary>Drops the undo and redo history, so that undo never crosses into the scene that was left.</summary>
    internal void Reject()
    {
        _undo.Clear();
        _redo.Clear();
    }

    /// <summary>Removes <paramref name="source"/> from the draft unless it is the picture being edited or the Primary.</summary>
    internal bool RemoveUnselectedSource(int source, int selectedSource)
    {
        // Source 0 is refused here so that Remove, which throws on it, is never reached; an absent
        // source also returns false and adds no history.
        if (source == 0 || source == selectedSource || !Draft.Layers.Any(layer => layer.Source == source)) return false;
        Remove(source);
        return true;
    }

    internal void CommitApplied()
    {
        Applied = Draft.Copy();
    }

    /// <summary>
    /// Renames link layers that still carry a generic default name, in both Draft and Applied,
    /// without an undo entry, so the rename survives undo and reaches output directly.
    /// </summary>
    internal bool ResolveGenericLinkName(Guid runtimeId, string label)
    {
        // Cleans the label: it trims outer whitespace, strips control characters and keeps at most
        // 128 characters. A label that cleans to empty or is itself generic is refused.
        var name = new string(label.Trim().Where(value => !char.IsControl(value)).Take(128).ToArray());
        if (name.Length == 0 || IsGenericLinkName(name)) return false;
        var changed = false;
        // Local function shared by both scenes; `changed` becomes true if a matching layer is
        // renamed in either of them.
        StudioScene Copy(StudioScene scene) => scene with {Layers = scene.Layers.Select(layer =>
        {
            if (layer.RuntimeId != runtimeId || layer.Kind != StudioSourceKind.Link || !IsGenericLinkName(layer.Name)) return layer;
            changed = true;
            return layer with {Name = name};
        }).ToArray()};
        Draft = Copy(Draft);
        Applied = Copy(Applied);
        return changed;
    }

    private static bool IsGenericLinkName(string name) => name is "Pririlia Link" or "PRIRILIA Link";

    internal StudioScene OutputForStart(bool hasProMembership)
        => OutputForStart(WindowsCreationAllowance.Legacy(hasProMembership));

    /// <summary>
    /// Throws rather than trimming the scene when the committed output has more visual sources than
    /// the allowance admits.
    /// </summary>
    internal StudioScene OutputForStart(WindowsCreationAllowance allowance)
    {
        if (!StudioCapacity.Admits(Applied, allowance))
            throw new ArgumentException("Current output exceeds the visual source quota.");
        return Applied.Copy();
    }

    internal void Update(StudioSceneLayer layer)
    {
        Edit(Draft with { Layers = Draft.Layers.Select(existing =>
            existing.Source == layer.Source ? layer : existing).ToArray() });
    }

    internal bool ApplyPictureAdjustments(
        IReadOnlyCollection<Guid> pictureIds,
        StudioPrimaryAdjustments value,
        StudioAdjustmentFields fields)
    {
        // A transaction needs 1 to 8 pictures, a valid value and at least one field, with no flags
        // outside Brightness, Contrast and Saturation.
        if (pictureIds is null || pictureIds.Count is < 1 or > 8
            || !value.IsValid || fields == 0
            || (fields & ~(StudioAdjustmentFields.Brightness | StudioAdjustmentFields.Contrast | StudioAdjustmentFields.Saturation)) != 0)
        {
            throw new ArgumentException("Invalid picture adjustment transaction.");
        }
        var ids = pictureIds.ToHashSet();
        // Duplicate ids shrink the set, and the layer count must match the set size, so a missing
        // picture throws, as do two layers sharing one RuntimeId.
        if (ids.Count != pictureIds.Count || Draft.Layers.Count(layer => ids.Contains(layer.RuntimeId)) != ids.Count)
            throw new ArgumentException("Picture selection no longer exists.");
        var scene = Draft with {Layers = Draft.Layers.Select(layer =>
        {
            if (!ids.Contains(layer.RuntimeId)) return layer;
            // A layer with no adjustments is treated as neutral (brightness 0, contrast 1,
            // saturation 1).
            var current = layer.PrimaryAdjustments ?? new StudioPrimaryAdjustments(0f, 1f, 1f);
            // Only flagged fields are taken from `value`. For example, with fields = Contrast,
            // value (0.2, 1.5, 0.8) and current (0, 1, 1), the result is (0, 1.5, 1).
            var next = new StudioPrimaryAdjustments(
                fields.HasFlag(StudioAdjustmentFields.Brightness) ? value.Brightness : current.Brightness,
                fields.HasFlag(StudioAdjustmentFields.Contrast) ? value.Contrast : current.Contrast,
                fields.HasFlag(StudioAdjustmentFields.Saturation) ? value.Saturation : current.Saturation);
            return next == current ? layer : layer with {PrimaryAdjustments = next};
        }).ToArray()};
        // An edit that changes nothing returns false and leaves the history untouched.
        if (scene.Encode() == Draft.Encode()) return false;
        Edit(scene);
        return true;
    }

    internal bool ApplyPictureLook(IReadOnlyCollection<Guid> pictureIds, StudioPictureLook look)
    {
        // A null look passes this check, since `null == false` is false, and the assignment below
        // then clears Look on every selected picture.
        if (pictureIds is null || pictureIds.Count is < 1 or > 8
            || look?.IsValid == false)
            throw new ArgumentException("Invalid picture look transaction.");
        var ids = pictureIds.ToHashSet();
        if (ids.Count != pictureIds.Count || Draft.Layers.Count(layer => ids.Contains(layer.RuntimeId)) != ids.Count)
            throw new ArgumentException("Picture selection no longer exists.");
        var scene = Draft with {Layers = Draft.Layers.Select(layer =>
            !ids.Contains(layer.RuntimeId) ? layer : layer with { Look = look }).ToArray()};
        if (scene.Encode() == Draft.Encode())
            return false;
        Edit(scene);
        return true;
    }

    internal bool ResetAllPictureColors()
    {
        // Resets colour state on every layer, not just a selection: neutral adjustments, no look
        // and no beauty.
        var scene = Draft with {Layers = Draft.Layers.Select(layer =>
            layer with { PrimaryAdjustments = new StudioPrimaryAdjustments(0f, 1f, 1f), Look = null, BeautyAmount = 0, BeautyRecipe = null }).ToArray()};
        if (scene.Encode() == Draft.Encode()) return false;
        Edit(scene);
        return true;
    }

    internal bool ApplyPictureBeauty(IReadOnlyCollection<Guid> pictureIds, float amount)
    {
        // Wraps a bare amount in a recipe that sets only Smoothing, so both overloads share one
        // validation and normalisation path.
        return ApplyPictureBeauty(pictureIds, new PortraitBeautyRecipeV2 { Smoothing = amount });
    }

    internal bool ApplyPictureBeauty(IReadOnlyCollection<Guid> pictureIds, PortraitBeautyRecipeV2 recipe)
    {
        if (pictureIds is null || pictureIds.Count is < 1 or > 8
            || recipe == null || !recipe.IsValid)
            throw new ArgumentException("Invalid picture beauty transaction.");
        var ids = pictureIds.ToHashSet();
        if (ids.Count != pictureIds.Count || Draft.Layers.Count(layer => ids.Contains(layer.RuntimeId)) != ids.Count)
            throw new ArgumentException("Picture selection no longer exists.");
        var normalized = recipe.Normalize();
        // BeautyAmount always receives the normalised smoothing value, but the recipe itself is
        // kept only when the normalised recipe reports Enabled, and is otherwise null.
        var scene = Draft with {Layers = Draft.Layers.Select(layer =>
            !ids.Contains(layer.RuntimeId)
                ? layer
                : layer with
                {
                    BeautyAmount = normalized.Smoothing,
                    BeautyRecipe = normalized.Enabled ? normalized : null
                }).ToArray()};
        if (scene.Encode() == Draft.Encode())
            return false;
        Edit(scene);
        return true;
    }

    /// <summary>
    /// Appends at the end of the layer array; Edit validates the result.
    /// </summary>
    internal void Add(StudioSceneLayer layer) => Edit(Draft with {Layers=Draft.Layers.Append(layer).ToArray()});

    internal void Remove(int source)
    {
        // Source 0 is the Primary and can never be removed; every layer with a matching Source is
        // dropped.
        if (source == 0) throw new ArgumentException("Primary is retained.");
        Edit(Draft with {Layers=Draft.Layers.Where(layer=>layer.Source!=source).ToArray()});
    }

    internal void Move(int source,int delta)
    {
        var layers=Draft.Layers.ToList(); int index=layers.FindIndex(layer=>layer.Source==source);
        // The target index is clamped to the array. For example, with 4 layers, index 1 and delta
        // -5 give 0. An unknown source returns before any history entry is made.
        if(index<0) return; int next=Math.Clamp(index+delta,0,layers.Count-1);
        var layer=layers[index]; layers.RemoveAt(index); layers.Insert(next,layer);
        Edit(Draft with {Layers=layers.ToArray()});
    }

    internal void ToEdge(int source,bool front)
    {
        var layers=Draft.Layers.ToList(); int index=layers.FindIndex(layer=>layer.Source==source);
        if(index<0)return; var layer=layers[index]; layers.RemoveAt(index);
        // Count is taken after removal, so `front` puts the layer last in the array and `!front`
        // puts it first.
        layers.Insert(front?layers.Count:0,layer);
        Edit(Draft with {Layers=layers.ToArray()});
    }

    internal void Template(bool split)
    {
        Template(split ? StudioTemplate.SideBySide : StudioTemplate.PrimaryCorners);
    }

    internal void SetLayoutPrimary(int source)
    {
        if (!Draft.Layers.Any(layer=>layer.Source==source)) throw new ArgumentException("Unknown layout primary.");
        // Clears the flag to null on every other layer, so at most one layer is ever marked as
        // layout primary.
        Edit(Draft with{Layers=Draft.Layers.Select(layer=>layer with{IsLayoutPrimary=
            layer.Source==source ?true:null}).ToArray()});
    }

    internal int LayoutPrimarySource =>
        Draft.Layers.FirstOrDefault(layer => layer.IsLayoutPrimary.GetValueOrDefault())?.Source ?? 0;

    internal bool PromoteToMainPicture(int source)
    {
        int layerIndex = Array.FindIndex(Draft.Layers, layer => layer.Source == source);
        int mainIndex = Array.FindIndex(Draft.Layers, layer => layer.IsLayoutPrimary.GetValueOrDefault());
        // The main picture is the flagged layer, or the Primary layer if none is flagged.
        if (mainIndex < 0) mainIndex = Array.FindIndex(Draft.Layers, layer => layer.Source == 0);
        if (layerIndex < 0) return false;
        if (layerIndex == mainIndex)
        {
            // Promoting the current main only makes it visible, and reports false when it already
            // is.
            if (Draft.Layers[layerIndex].Visible) return false;
            Update(Draft.Layers[layerIndex] with { Visible = true });
            return true;
        }

        var layer = Draft.Layers[layerIndex];
        var main = Draft.Layers[mainIndex];
        var layers = Draft.Layers.ToArray();
        // The two layers trade array slots and layouts, but each keeps its own opacity; the
        // promoted layer takes the main's slot and flag.
        layers[mainIndex] = layer with { IsLayoutPrimary = true, Visible = true, Layout = main.Layout with
        {
            Opacity = layer.Layout.Opacity
        } };
        layers[layerIndex] = main with { IsLayoutPrimary = null, Layout = layer.Layout with
        {
            Opacity = main.Layout.Opacity
        } };
        // This is the newly promoted layer in the main slot; the rest of the method checks whether
        // its borrowed layout is big enough.
        var previousMain = layers[mainIndex];
        var previousMainArea = layers.Where((_, index) => index != mainIndex && layers[index].Visible)
            .Select(layer => layer.Layout.Width * layer.Layout.Height)
            .DefaultIfEmpty(0).Max();
        // If the new main is under 1.5 times the largest other visible area, the scene is relaid
        // out. For example, a 0.26×0.26 main (0.0676) against a full-frame layer (1.0) is too
        // small.
        if (previousMainArea > 0 && previousMain.Layout.Width * previousMain.Layout.Height < previousMainArea * 1.5f)
        {
            layers[mainIndex] = previousMain with
            {
                Layout = new StudioLayout(0, 0, 1, .72f, previousMain.Layout.Opacity)
            };
            // The new main takes the top 72%, and the other visible layers split the bottom 28%
            // strip evenly. With two others, they sit at x 0 and 0.5, each 0.5 wide.
            int[] others = Enumerable.Range(0, layers.Length)
                .Where(index => index != mainIndex && layers[index].Visible).ToArray();
            for (int position = 0; position < others.Length; position++)
            {
                int index = others[position];
                StudioSceneLayer other = layers[index];
                layers[index] = other with { Layout = new StudioLayout(
                    position / (float)others.Length, .72f, 1f / others.Length, .28f,
                    other.Layout.Opacity) };
            }
        }
        Edit(Draft with { Layers = layers });
        return true;
    }

    internal void Template(StudioTemplate template, int selectedSource = 0)
    {
        if (!Enum.IsDefined(template)) throw new ArgumentException("Invalid layout.");
        if (template == StudioTemplate.FillSelected)
        {
            // Single throws unless exactly one layer has the selected source; only that layer is
            // changed.
            Update(Draft.Layers.Single(layer => layer.Source == selectedSource)
                with { Layout = new StudioLayout(0,0,1,1), Visible = true });
            return;
        }
        var main = Draft.Layers.FirstOrDefault(layer => layer.IsLayoutPrimary.GetValueOrDefault())
            ?? Draft.Layers.Single(layer => layer.Source == 0);
        // The main layer is put first so that index 0 in Position always means the main picture.
        var layers = Draft.Layers.Where(layer => layer.Source != main.Source).Prepend(main).ToArray();
        int count = layers.Length;
        int auxiliary = count - 1;
        // Corner templates have only four slots, so five or more auxiliary layers fall back to the
        // bottom-strip layout.
        if ((template is StudioTemplate.PrimaryCorners or StudioTemplate.FourCorners) && auxiliary > 4)
            template = StudioTemplate.PrimaryBottom;
        StudioLayout Position(int index)
        {
            if (count == 1) return new StudioLayout(0, 0, 1, 1);
            if (template == StudioTemplate.SideBySide)
            {
                if (count == 2 && template == StudioTemplate.SideBySide)
                    return new StudioLayout(index * .5f, 0, .5f, 1);
                // With three or more layers, the main fills the left two thirds and the rest stack
                // in the right third. For example, with 3 auxiliaries, index 2 sits at y 1/3 with
                // height 1/3.
                if (index == 0) return new StudioLayout(0, 0, 2f / 3, 1);
                return new StudioLayout(2f / 3, (float)(index - 1) / auxiliary, 1f / 3, 1f / auxiliary);
            }
            if (template == StudioTemplate.TopAndBottom && count == 2)
                return new StudioLayout(0, index * .5f, 1, .5f);
            if (template == StudioTemplate.TopAndBottom || template == StudioTemplate.PrimaryBottom)
            {
                if (index == 0) return new StudioLayout(0, 0, 1, .72f);
                return new StudioLayout((float)(index - 1) / auxiliary, .72f, 1f / auxiliary, .28f);
            }
            if (template == StudioTemplate.Grid)
            {
                // The last row's cells widen to fill it. For example, count 5 gives 3 columns and
                // 2 rows, and index 4 lands in row 1 with 2 cells, at x 0.5 and width 0.5.
                int columns = count <= 4 ? 2 : 3;
                int rows = (int)Math.Ceiling(count / (double)columns);
                int row = index / columns;
                int cellsInRow = Math.Min(columns, count - row * columns);
                return new StudioLayout((index % columns) / (float)cellsInRow, row / (float)rows,
                    1f / cellsInRow, 1f / rows);
            }
            // The remaining templates, PrimaryCorners and FourCorners, show the main full frame
            // with up to four 0.26-sized tiles taken from the fixed corner table in order.
            if (index == 0) return new StudioLayout(0, 0, 1, 1);
            var small = new[] { (.72f,.68f),(.02f,.68f),(.72f,.03f),(.02f,.03f) };
            return new StudioLayout(small[index - 1].Item1, small[index - 1].Item2, .26f, .26f);
        }
        // Layouts are keyed by Source, so ToDictionary throws if two layers share a Source.
        var positions = layers.Select((layer,index)=>(layer.Source, Position(index)))
            .ToDictionary(pair=>pair.Source,pair=>pair.Item2);
        // The Draft order is kept here, and every layer is made visible with its crop reset and
        // fit set to Fit.
        var normalized=Draft.Layers.Select(layer=>layer with{Layout=positions[layer.Source],
            Visible=true,CropX=0,CropY=0,CropWidth=1,CropHeight=1,Fit=StudioFit.Fit}).ToArray();
        // For corner templates the full-frame main moves to the start of the array, the position
        // ToEdge uses for the back, so the corner tiles stay ahead of it in order.
        if(template is StudioTemplate.PrimaryCorners or StudioTemplate.FourCorners)
            normalized=normalized.Where(layer=>layer.Source!=main.Source).Prepend(
                normalized.Single(layer=>layer.Source==main.Source)).ToArray();
        Edit(Draft with { Layers = normalized });
    }
}
