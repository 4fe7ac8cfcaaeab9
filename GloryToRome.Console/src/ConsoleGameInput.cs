using GloryToRome.Engine.Models;

namespace GloryToRome.Console;

/// <summary>
/// The local game's player input: the engine's decision logic asking through menus on the console.
/// </summary>
public sealed class ConsoleGameInput() : EngineGameInput(new InputHandler(), new PlainLabelFormatter());
