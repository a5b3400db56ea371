<?xml version="1.0" encoding="utf-8"?>
<gml:FeatureCollection xmlns:gml="http://www.opengis.net/gml" xmlns:app="http://www.seltara.eus/gmli01">
<gml:metaDataProperty>
	<app:cabecera>
		<app:expediente>EXP-2026-01</app:expediente>
		<app:fecha>2026-12-01</app:fecha>
		<app:proveedor>Topografia Araba</app:proveedor>
		<app:titulo>Levantamiento del barrio</app:titulo>
		<app:descripcion>Farolas, red y parcelas</app:descripcion>
	</app:cabecera>
</gml:metaDataProperty>
<gml:boundedBy>
	<gml:Envelope srsName="http://www.opengis.net/gml/srs/epsg.xml#25830">
		<gml:lowerCorner>526000 4743000 0</gml:lowerCorner>
		<gml:upperCorner>526100 4743100 0</gml:upperCorner>
	</gml:Envelope>
</gml:boundedBy>
<gml:featureMember>
	<app:FAROLA>
		<app:the_geom><gml:Point srsName="0"><gml:coordinates>526010.25,4743010.5,520.125</gml:coordinates></gml:Point></app:the_geom>
		<app:ID>F1</app:ID>
		<app:NOMBRE>Farola de la plaza</app:NOMBRE>
		<app:TIPO>LED</app:TIPO>
		<app:ALTURA>4.5</app:ALTURA>
		<app:COD_EXP>EXP-2026-01</app:COD_EXP>
		<app:ANNO>2026</app:ANNO>
	</app:FAROLA>
</gml:featureMember>
<gml:featureMember>
	<app:FAROLA>
		<app:the_geom><gml:Point srsName="0"><gml:coordinates>526090,4743090,521</gml:coordinates></gml:Point></app:the_geom>
		<app:ID>F2</app:ID>
		<app:NOMBRE>Farola de l'esquina</app:NOMBRE>
		<app:TIPO>VSAP</app:TIPO>
		<app:ALTURA>6</app:ALTURA>
		<app:COD_EXP>OBRA-2019-07</app:COD_EXP>
		<app:ANNO>2019</app:ANNO>
	</app:FAROLA>
</gml:featureMember>
<gml:featureMember>
	<app:TUBERIA>
		<app:the_geom><gml:LineString srsName="0"><gml:coordinates>526000,4743000,519 526050,4743020,519.5 526100,4743100,520</gml:coordinates></gml:LineString></app:the_geom>
		<app:ID>T1</app:ID>
		<app:NOMBRE>Ramal norte</app:NOMBRE>
		<app:MATERIAL>PVC</app:MATERIAL>
		<app:DIAMETRO>110</app:DIAMETRO>
		<app:COD_EXP>EXP-2026-01</app:COD_EXP>
		<app:ANNO>2026</app:ANNO>
	</app:TUBERIA>
</gml:featureMember>
<gml:featureMember>
	<app:PARCELA>
		<app:the_geom><gml:Polygon srsName="0">
			<gml:outerBoundaryIs><gml:LinearRing><gml:coordinates>526000,4743000,0 526040,4743000,0 526040,4743040,0 526000,4743040,0 526000,4743000,0</gml:coordinates></gml:LinearRing></gml:outerBoundaryIs>
			<gml:innerBoundaryIs><gml:LinearRing><gml:coordinates>526020,4743020,0 526030,4743020,0 526030,4743030,0 526020,4743030,0 526020,4743020,0</gml:coordinates></gml:LinearRing></gml:innerBoundaryIs>
		</gml:Polygon></app:the_geom>
		<app:ID>P1</app:ID>
		<app:NOMBRE>Parcela 1</app:NOMBRE>
		<app:USO>RES</app:USO>
		<app:SUPERFICIE>1500.75</app:SUPERFICIE>
		<app:DOCUMENTO>plano.txt</app:DOCUMENTO>
		<app:COD_EXP>EXP-2026-01</app:COD_EXP>
		<app:ANNO>2026</app:ANNO>
	</app:PARCELA>
</gml:featureMember>
</gml:FeatureCollection>
