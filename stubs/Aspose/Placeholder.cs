namespace Aspose { }
