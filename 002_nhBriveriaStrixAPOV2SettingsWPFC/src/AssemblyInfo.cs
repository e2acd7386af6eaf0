using System;
using System.Reflection;
using System.Runtime.InteropServices;  
// Les informations générales relatives à un assembly dépendent de
// l'ensemble d'attributs suivant. Changez les valeurs de ces attributs pour modifier les informations
// associées à un assembly.
[assembly: AssemblyTitle("nhBriveriaStrixAPOV2SettingsWPFControls")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Audio")]
[assembly: AssemblyProduct("nhBriveriaStrixAPOV2SettingsWPFControls")]
[assembly: AssemblyCopyright("Copyright ©  2018")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
// L'affectation de la valeur false à ComVisible rend les types de cet 
// assembly invisibles aux composants COM. Si vous avez besoin d'accéder à
// un type de cet assembly à partir de COM, affectez la valeur true à l'attribut ComVisible
// pour ce type.
[assembly: ComVisible(false)]
// Le GUID ci-dessous est pour l'ID de la typelib si ce projet est exposé à COM
[assembly: Guid("2f77f9be-e003-4e0a-bdf9-77d9efe57d84")]
// Les informations de version pour un assembly se composent des quatre valeurs suivantes :
//
//      Version principale
//      Version secondaire 
//      Numéro de build
//      Révision
//
[assembly: AssemblyVersion("1.1.22.0")]
[assembly: AssemblyFileVersion("1.1.22.0")]
