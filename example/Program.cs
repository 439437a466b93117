using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the host's part: builds the level, then runs the steps of the input file named on the
/// command line, or of standard input, and prints the scene after each. A step is a number of
/// frames with the keys held during them ("12 RightArrow Space"), or a call that the scene's other
/// scripts make, with its argument: Rotate, MoveToNext, ShowButton, HideButton, LaunchEffect, Skip.
/// </summary>
public static class Program {
    public static int Main(string[] a_Args) {
        LevelScene l_scene = LevelScene.Build();
        TextReader l_input = a_Args.Length > 0 ? File.OpenText(a_Args[0]) : Console.In;
        for (string l_line = l_input.ReadLine(); l_line != null; l_line = l_input.ReadLine()) {
            string[] l_words = l_line.Trim().Split(' ', 2);
            string l_argument = l_words.Length > 1 ? l_words[1] : "";
            int l_frames;
            if (l_words[0] == "") {
                continue;
            } else if (int.TryParse(l_words[0], out l_frames)) {
                KeyCode[] l_keys = l_argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<KeyCode>).ToArray();
                for (int i = 0; i < l_frames; i++) {
                    l_scene.Frame(l_keys);
                }
            } else if (l_words[0] == "Rotate") {
                l_scene.m_Player.Rotate(int.Parse(l_argument));
            } else if (l_words[0] == "MoveToNext") {
                l_scene.m_Lift.MoveToNext(int.Parse(l_argument));
            } else if (l_words[0] == "ShowButton") {
                l_scene.m_Player.ShowButton(l_argument);
            } else if (l_words[0] == "HideButton") {
                l_scene.m_Player.HideButton();
            } else if (l_words[0] == "LaunchEffect") {
                l_scene.m_Typewriter.LaunchEffect(l_argument);
            } else if (l_words[0] == "Skip") {
                l_scene.m_Typewriter.Skip();
            } else {
                Console.Error.WriteLine("unknown step: " + l_line);
                return 1;
            }
            Console.WriteLine(l_scene.Describe());
        }
        return 0;
    }
}
