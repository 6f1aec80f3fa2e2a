/*
 * Stores a CopiaEntrada as a REG_MULTI_SZ value named "Copia" under the current user's hive and
 * reads it back with strict checks. The layout is the marker "1", the pending flag "0" or "1",
 * then 11 values each for Original, Esperado and Antes, giving 35 strings.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
namespace SelviTec { sealed class CopiaEntrada { internal uint[] Original; internal uint[] Esperado; internal uint[] Antes; internal bool Pendente; internal CopiaEntrada Copiar() { return new CopiaEntrada { Original = (uint[])Original.Clone(), Esperado = (uint[])Esperado.Clone(), Antes = (uint[])Antes.Clone(), Pendente = Pendente }; } }
    sealed class RegistroEntrada : IRegistroEntrada
    {
        const string Caminho = @"Software\SelviTec\Entrada\v1";
        /// <summary>
        /// Returns null when the key or value is absent. Throws InvalidOperationException on a
        /// wrong type, a wrong count, a bad marker or flag, or any part that is not plain digits
        /// (NumberStyles.None rejects signs and spaces). Parts 2–12 become Original, 13–23 Esperado
        /// and 24–34 Antes, and each array then goes through EntradaGamer.Validar.
        /// </summary>
        public CopiaEntrada Ler() { using (var chave = Registry.CurrentUser.OpenSubKey(Caminho)) { var valor = chave == null ? null : chave.GetValue("Copia"); if (valor == null) return null; var texto = valor as string[]; if (texto == null || texto.Length != 35 || texto[0] != "1" || texto[1] != "0" && texto[1] != "1") throw new InvalidOperationException("A cópia de mouse e teclado contém um formato inválido."); var valores = texto.Skip(2).Select(parte => { uint numero; if (!uint.TryParse(parte, NumberStyles.None, CultureInfo.InvariantCulture, out numero)) throw new InvalidOperationException("A cópia de mouse e teclado contém um valor inválido."); return numero; }).ToArray(); var copia = new CopiaEntrada { Original = valores.Take(11).ToArray(), Esperado = valores.Skip(11).Take(11).ToArray(), Antes = valores.Skip(22).Take(11).ToArray(), Pendente = texto[1] == "1" }; EntradaGamer.Validar(copia.Original); EntradaGamer.Validar(copia.Esperado); EntradaGamer.Validar(copia.Antes); return copia; } }
        /// <summary>
        /// Writes the same layout Ler expects and flushes the key.
        /// </summary>
        public void Salvar(CopiaEntrada copia) { var valores = new[] { "1", copia.Pendente ? "1" : "0" }.Concat(copia.Original.Concat(copia.Esperado).Concat(copia.Antes).Select(valor => valor.ToString(CultureInfo.InvariantCulture))).ToArray(); using (var chave = Registry.CurrentUser.CreateSubKey(Caminho)) { chave.SetValue("Copia", valores, RegistryValueKind.MultiString); chave.Flush(); } }
        /// <summary>
        /// A missing key is ignored, and DeleteValue with false does not throw when the value is
        /// absent. The key itself is kept.
        /// </summary>
        public void Limpar() { using (var chave = Registry.CurrentUser.OpenSubKey(Caminho, true)) { if (chave == null) return; chave.DeleteValue("Copia", false); chave.Flush(); } }
    }
}
