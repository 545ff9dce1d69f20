using QuotaRoulette;

// example::: the start: a host opens a lobby, goes to the company building, spins the wheel beside the counter once and
// sees the credits change.
Game.Lobby();
var wheel = Game.Company();
System.Console.WriteLine("credits before: " + Game.Terminal.groupCredits);
Game.PressE(wheel);
Game.Frames(Plugin.SpinSeconds.Value * 1.1f + 1f);
System.Console.WriteLine("credits after: " + Game.Terminal.groupCredits);
