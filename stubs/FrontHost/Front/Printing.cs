// Stand-in for iikoFront (the host): orders, clients and printed markup as text lines.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace FrontHost.Front
{
    public static class Printing
    {
        private const int Width = 48;

        /// <param name="title">BILL, CHEQUE, or ORDER (which adds the status, the guest's client and the external data).</param>
        public static List<string> Order(Order order, string title, InMemoryFront front = null)
        {
            var lines = new List<string> { $"==== {title} #{order.Number} ({order.Id}) ====" };
            if (front != null)
            {
                lines.Add($"status {order.Status}{(order.SplitUp ? ", split up" : string.Empty)}");
                lines.AddRange(order.CustomerIds.Select(id => $"client: {Client((Client)front.GetClientById(id))}"));
            }

            foreach (var item in order.Items.Cast<OrderProductItem>())
            {
                var product = (Product)item.Product;
                var discount = item.DiscountSum != 0 ? $" (discount {item.DiscountSum:0.00})" : string.Empty;
                lines.Add(Pair($"{product.Name} [{product.Number}] x{item.Amount}{(item.Deleted ? " DELETED" : string.Empty)}{discount}", $"{item.ResultSum:0.00}"));
                if (!string.IsNullOrEmpty(item.Comment))
                {
                    lines.Add($"  comment: {item.Comment}");
                }
            }

            lines.Add(Pair("Full sum", $"{order.FullSum:0.00}"));
            lines.AddRange(order.AppliedDiscounts.Select(d => Pair($"Discount {d.Discount.DiscountType.Name}", $"-{d.DiscountSum:0.00}")));
            lines.Add(Pair("Total", $"{order.ResultSum:0.00}"));
            lines.AddRange(order.Payments.Select(p => Pair($"Payment {p.Type.Name}", $"{p.Sum:0.00}")));
            if (front != null)
            {
                lines.AddRange(order.ExternalData.Select(pair => $"external data {pair.Key} = {pair.Value}"));
            }

            return lines;
        }

        public static string Client(Client client) =>
            $"{client.Name}, card {client.CardNumber ?? "-"}, phone {string.Join(" ", client.Phones.Select(p => p.Value))}, e-mail {string.Join(" ", client.Emails.Select(e => e.Value))}";

        /// <summary>
        /// Printed markup: left, center, pair (left/right), line, np (empty line), qrcode.
        /// </summary>
        public static List<string> Markup(XElement element)
        {
            var lines = new List<string>();
            switch (element.Name.LocalName)
            {
                case "pair":
                    lines.Add(Pair((string)element.Attribute("left"), (string)element.Attribute("right")));
                    return lines;
                case "line":
                    lines.Add(new string('-', Width));
                    return lines;
                case "np":
                    lines.Add(string.Empty);
                    return lines;
                case "qrcode":
                    lines.Add($"[QR {element.Value}]");
                    return lines;
            }

            if (!element.HasElements)
            {
                lines.Add(element.Name.LocalName == "center" ? element.Value.PadLeft((Width + element.Value.Length) / 2) : element.Value);
                return lines;
            }

            foreach (var child in element.Nodes())
            {
                lines.AddRange(child is XElement childElement ? Markup(childElement) : new List<string> { child.ToString() });
            }

            return lines;
        }

        private static string Pair(string left, string right) => left + " " + right.PadLeft(System.Math.Max(1, Width - left.Length - 1));
    }
}
