// Stand-in for the Cocos2D-XNA engine: lets the test project reach the engine's internal test hooks.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SuperAsqr.Tests")]
