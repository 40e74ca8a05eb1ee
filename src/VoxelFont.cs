/*
 * Turns the text field into one child per character on a grid of 0.1-unit voxels: a copy of a
 * Resources prefab for each glyph, or an empty object for a space or any character the table
 * lacks. Lines split on '\n' stack downward 7 voxels apart, and within a line each glyph advances
 * by its width, its x offset and a one-voxel gap. Each layout destroys the previous children, and
 * Start lays out only if ChangeText hasn't already done so.
 */
using System.Collections.Generic;
using UnityEngine;

// Lays text out as voxel letters, one child per character.
public class VoxelFont : MonoBehaviour
{
    // Local units per voxel.
    private const float VOXEL = 0.1f;
    private const int LETTER_GAP = 1;
    private const int LINE_HEIGHT = 7;

    private static readonly Color32 DARK_COLOR = new Color32(60, 60, 60, 255);

    /// <summary>
    /// GetLetter looks characters up in upper case, so lower-case letters share these entries; the
    /// space entry has no resource, and MakeLetterObject turns that into an empty object.
    /// </summary>
    private static readonly Letter[] LETTERS = new Letter[] {
        new Letter('A', "Letters/A", 4), new Letter('B', "Letters/B", 4),
        new Letter('C', "Letters/C", 4), new Letter('D', "Letters/D", 4),
        new Letter('E', "Letters/E", 4), new Letter('F', "Letters/F", 4),
        new Letter('G', "Letters/G", 4), new Letter('H', "Letters/H", 4),
        new Letter('I', "Letters/I", 3), new Letter('J', "Letters/J", 4),
        new Letter('K', "Letters/K", 4), new Letter('L', "Letters/L", 4),
        new Letter('M', "Letters/M", 5), new Letter('N', "Letters/N", 5),
        new Letter('O', "Letters/O", 4), new Letter('P', "Letters/P", 4),
        new Letter('Q', "Letters/Q", 4), new Letter('R', "Letters/R", 4),
        new Letter('S', "Letters/S", 4), new Letter('T', "Letters/T", 5),
        new Letter('U', "Letters/U", 4), new Letter('V', "Letters/V", 5),
        new Letter('W', "Letters/W", 5), new Letter('X', "Letters/X", 5),
        new Letter('Y', "Letters/Y", 5), new Letter('Z', "Letters/Z", 4),
        new Letter('0', "Letters/0", 4), new Letter('1', "Letters/1", 3),
        new Letter('2', "Letters/2", 4), new Letter('3', "Letters/3", 4),
        new Letter('4', "Letters/4", 4), new Letter('5', "Letters/5", 4),
        new Letter('6', "Letters/6", 4), new Letter('7', "Letters/7", 4),
        new Letter('8', "Letters/8", 4), new Letter('9', "Letters/9", 4),
        new Letter(' ', null, 3),
        new Letter('$', "Letters/dollar", 4),
        new Letter('.', "Letters/period", 1),
        new Letter(',', "Letters/comma", 1, 0, -1),
        new Letter('!', "Letters/exclamation", 1),
        new Letter('?', "Letters/question", 4),
        new Letter('\'', "Letters/apostrophe", 1, 0, 3),
        new Letter('-', "Letters/dash", 3, 0, 2),
        new Letter('&', "Letters/ampersand", 5),
        new Letter(':', "Letters/colon", 1),
        new Letter('/', "Letters/slash", 3),
    };

    /// <summary>
    /// Filled on the first GetLetter call and shared by every instance; if a character appeared
    /// twice in LETTERS, the later entry would win.
    /// </summary>
    private static Dictionary<char, Letter> letterTable;

    public string text;
    public bool darkText;

    private List<GameObject> letters = new List<GameObject>();
    /// <summary>
    /// Set by every LayOut, so Start skips a rebuild when ChangeText ran before it.
    /// </summary>
    private bool laidOut;

    void Start()
    {
        if (!laidOut)
        {
            LayOut();
        }
    }

    public void ChangeText(string newText)
    {
        text = newText;
        LayOut();
    }

    public int GetNumLines()
    {
        return Lines().Length;
    }

    public int GetMaxLineLength()
    {
        int maxLength = 0;
        foreach (string line in Lines())
        {
            maxLength = Mathf.Max(maxLength, line.Length);
        }
        return maxLength;
    }

    private string[] Lines()
    {
        // Null text counts as one empty line, so GetNumLines then gives 1 and GetMaxLineLength
        // gives 0.
        return (text ?? "").Split('\n');
    }

    private static Letter GetLetter(char c)
    {
        if (letterTable == null)
        {
            letterTable = new Dictionary<char, Letter>();
            foreach (Letter letter in LETTERS)
            {
                letterTable[letter.c] = letter;
            }
        }
        Letter found;
        // A character with no entry leaves found null, which LayOut replaces with the space entry.
        letterTable.TryGetValue(char.ToUpperInvariant(c), out found);
        return found;
    }

    private void LayOut()
    {
        laidOut = true;
        foreach (GameObject old in letters)
        {
            Destroy(old);
        }
        letters.Clear();

        string[] lines = Lines();
        for (int row = 0; row < lines.Length; ++row)
        {
            float x = 0;
            float y = -row * LINE_HEIGHT;
            foreach (char c in lines[row])
            {
                // Characters outside the table take a space.
                Letter letter = GetLetter(c) ?? GetLetter(' ');
                GameObject child = MakeLetterObject(letter);
                // The child is named after the typed character even when a space stands in for it.
                child.name = "" + c;
                child.transform.localPosition = new Vector3(
                    (x + letter.offsetX) * VOXEL,
                    (y + letter.offsetY) * VOXEL,
                    0);
                child.transform.localRotation = Quaternion.identity;
                letters.Add(child);

                // The x offset both shifts the glyph and widens its advance. Example, if neither
                // glyph has an x offset: 'A' sits at x 0, 'I' at 0+4+1 = 5, and the next glyph at
                // 5+3+1 = 9 voxels, which is 0.9 local units.
                x += letter.size + letter.offsetX + LETTER_GAP;
            }
        }
    }

    private GameObject MakeLetterObject(Letter letter)
    {
        if (letter.resource == null)
        {
            GameObject space = new GameObject();
            space.transform.parent = transform;
            space.transform.localScale = Vector3.one;
            return space;
        }
        // darkText is read only here, at layout time, so a later change to it shows only after the
        // next ChangeText.
        GameObject child = Instantiate(Resources.Load<GameObject>(letter.resource), transform);
        if (darkText)
        {
            foreach (Renderer renderer in child.GetComponentsInChildren<Renderer>())
            {
                // In Unity, reading renderer.material gives each renderer its own material copy,
                // so the tint doesn't reach other objects that share the prefab's material.
                if (renderer.material != null)
                {
                    renderer.material.color = DARK_COLOR;
                }
            }
        }
        return child;
    }
}
