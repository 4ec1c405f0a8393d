// Stand-in for iikoFront (the host): the console — loads the plug-in into the in-memory front and runs the cashier's commands
// read line by line from the input (a script works as well as a terminal).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FrontHost.Front;
using FrontHost.Front.Screens;

namespace FrontHost
{
    public static class Program
    {
        private const string Help = @"commands:
  menu | orders | clients | buttons | show [number]
  new | select <number> | add <code or number> [amount] | extdata <key> <value>
  scan <barcode> | press <button caption> | screen edit|pay|main | payment
  pay <payment type name or system key> <sum> | bill | unbill | close | storno <number> | split
  task <method> <json payload, $order = the open order's id> | wait <seconds> | help | quit
pop-ups and PIN prompts read their answer from the next line.";

        /// <summary>
        /// Setting: <c>--config &lt;dir&gt;</c> or FRONTHOST_CONFIG_DIR, the plug-in's config folder (default FrontHost/config
        /// under the temp folder).
        /// </summary>
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            var configDir = Path.GetFullPath(args.SkipWhile(arg => arg != "--config").Skip(1).FirstOrDefault() ?? Environment.GetEnvironmentVariable("FRONTHOST_CONFIG_DIR")
                                             ?? Path.Combine(Path.GetTempPath(), "FrontHost", "config"));
            var front = new InMemoryFront(Path.Combine(AppContext.BaseDirectory, "menu.json"), Console.In, Console.Out) { Echo = Console.IsInputRedirected };
            var plugin = Run(front, () => new PluginHost(front, configDir, Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Plugin.App.dll"))));
            front.Write("FrontHost ready; type 'help' for the commands.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                if (front.Echo)
                {
                    front.Write($"> {line}");
                }

                Run(front, () => Execute(front, plugin, line));
            }

            Run(front, () => plugin?.Dispose());
            front.Write("[front] plug-in unloaded, bye");
            return 0;
        }

        private static void Execute(InMemoryFront front, PluginHost plugin, string line)
        {
            var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "help":
                    front.Write(Help);
                    break;
                case "menu":
                    front.Products.ForEach(p => front.Write($"{p.Code,-4} {p.Number,-22} {p.Name,-24} {p.Price,8:0.00} {p.Parent?.Name ?? "-"}, cash register {p.CashRegister}{(p.IsActive ? string.Empty : ", inactive")}"));
                    break;
                case "orders":
                    front.GetOrders().Cast<Order>().ToList().ForEach(o => front.Write($"#{o.Number} {o.Id} {o.Status} {o.ResultSum:0.00}{(o == front.CurrentOrder ? " (open)" : string.Empty)}"));
                    break;
                case "clients":
                    front.Clients.ToList().ForEach(c => front.Write($"{c.Id} {Printing.Client(c)}"));
                    break;
                case "buttons":
                    front.Buttons.ToList().ForEach(b => front.Write($"{(b.OrderEditScreen ? "order edit screen" : "plugins menu")}: {b.Caption}"));
                    break;
                case "show":
                    var order = words.Length > 0 ? front.Orders.First(o => o.Number == int.Parse(words[0])) : front.CurrentOrder;
                    Printing.Order(order ?? throw new InvalidOperationException("No order is open."), "ORDER", front).ForEach(front.Write);
                    break;
                case "new":
                    front.Write($"order #{front.NewOrder().Number} opened");
                    break;
                case "select":
                    front.Write($"order #{front.SelectOrder(int.Parse(rest)).Number} opened");
                    break;
                case "add":
                    var item = front.AddProduct(words[0], words.Length > 1 ? decimal.Parse(words[1]) : 1);
                    front.Write($"added {item.Product.Name} x{item.Amount}, order total {front.CurrentOrder.ResultSum:0.00}");
                    break;
                case "extdata":
                    front.SetExternalData(words[0], rest.Substring(words[0].Length).Trim());
                    break;
                case "scan":
                    front.Write(front.Scan(rest) ? "scan handled by the plug-in" : "scan not handled");
                    break;
                case "press":
                    front.PressButton(rest);
                    break;
                case "screen":
                    front.ChangeScreen(rest == "edit" ? new OrderEditScreen() : rest == "pay" ? new OrderPayScreen() : new MainScreen());
                    break;
                case "payment":
                    front.Write(front.GoToPayment() ? "payment screen opened" : "payment screen not opened");
                    break;
                case "pay":
                    var sum = words.Last();
                    var payment = front.Pay(rest.Substring(0, rest.Length - sum.Length).Trim(), decimal.Parse(sum));
                    front.Write(payment != null ? $"payment {payment.Type.Name} {payment.Sum:0.00} added" : "payment not added");
                    break;
                case "bill":
                    front.Bill();
                    break;
                case "unbill":
                    front.CancelBill();
                    front.Write("bill cancelled");
                    break;
                case "close":
                    front.Close();
                    break;
                case "storno":
                    front.Storno(int.Parse(rest));
                    break;
                case "split":
                    front.Split();
                    break;
                case "task":
                    var terminal = plugin?.TerminalService ?? throw new InvalidOperationException("The plug-in holds no terminal service.");
                    terminal.Publish(words[0], rest.Substring(words[0].Length).Trim().Replace("$order", front.CurrentOrder?.Id.ToString()));
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest)));
                    break;
                default:
                    front.Write($"unknown command '{parts[0]}'; type 'help'");
                    break;
            }
        }

        private static T Run<T>(InMemoryFront front, Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException { InnerException: not null } ? e.InnerException : e;
                front.Write($"[front] error: {error.GetType().Name}: {error.Message}");
                return default;
            }
        }

        private static void Run(InMemoryFront front, Action action) => Run(front, () =>
        {
            action();
            return 0;
        });
    }
}
